/*
 * Drives a 3D bag's Animator through integer states and reports animation milestones through two
 * delegates. Start puts the animator in the _In state and detaches the object from its parent.
 * Update then polls base-layer state each frame: it moves to _Idle once "In" completes, fires
 * OnBagAnimationDone once a click state passes 60%, and fires OnHide and deactivates the object
 * when "Out" completes. ShowBag picks the slot or standard mesh, and SetBagTexture applies the
 * looked-up material to the matching renderer.
 */
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Bag;
using UnityEngine;

namespace SelneRa.SoccerHeroes.UI.Bag
{
    public class UiBagBehaviour : MonoBehaviour
    {
        public delegate void OnBagAnimDone();
        public delegate void OnBagAnimOut();

        /// <summary>
        /// Name of the Animator integer parameter that both Start and SetAnimatorState write to.
        /// </summary>
        public string _AnimParameterId = "CurrentState";

        public GameObject _SlotBag;
        public GameObject _StandardBag;

        /// <summary>
        /// State values written into the animator parameter; what each number selects is decided by
        /// the animator controller's transitions.
        /// </summary>
        public int _In;
        public int _Idle;
        public int _FirstClick;
        public int _ClickFollowThrough;
        public int _Out;

        public Animator _Animator;
        public OnBagAnimDone OnBagAnimationDone;
        public OnBagAnimOut OnHide;
        public Renderer _StandardBagRenderer;
        public Renderer _SlotBagRenderer;

        private int mCurrentState;
        /// <summary>
        /// Latches OnBagAnimationDone so it fires once per click; only reaching "Default_State"
        /// clears it.
        /// </summary>
        private bool mBroadcastedAnimDoneEvent;

        /// <summary>
        /// Reads layer 0 again on each access, so every check in Update sees the animator's current
        /// state.
        /// </summary>
        private AnimatorStateInfo pCurrentStateInfo { get { return _Animator.GetCurrentAnimatorStateInfo(0); } }

        void Start()
        {
            mCurrentState = _In;

            AudioController.PlaySFX("Bag_Falls");

            if (_Animator != null)
            {
                _Animator.SetInteger(_AnimParameterId, mCurrentState);
            }

            if (transform.parent != null)
            {
                // Assigning the parent property keeps the world pose, so the bag stays in place
                // but stops following its former parent.
                transform.parent = null;
            }
        }

        public void ShowBag(bool isSlotBag = false)
        {
            _SlotBag.SetActive(isSlotBag);
            _StandardBag.SetActive(isSlotBag == false);

            gameObject.SetActive(true);
        }

        public void Update()
        {
            if (_Animator != null)
            {
                // Only the _In request waiting on "In" is handled here; every other combination
                // falls through to the name checks below.
                if (mCurrentState == _In && pCurrentStateInfo.IsName("In"))
                {
                    // normalizedTime reaches 1 when one full pass of the clip has played.
                    if (pCurrentStateInfo.normalizedTime >= 1f)
                    {
                        SetAnimatorState(_Idle);
                    }
                }
                else
                {
                    if (pCurrentStateInfo.IsName("Out"))
                    {
                        if (pCurrentStateInfo.normalizedTime >= 1f)
                        {
                            if (OnHide != null)
                            {
                                OnHide();
                            }
                            // Deactivating stops Update, so OnHide is not raised again on later
                            // frames.
                            gameObject.SetActive(false);
                        }
                    }
                    else if (pCurrentStateInfo.IsName("Default_State"))
                    {
                        mBroadcastedAnimDoneEvent = false;
                    }
                    else if (pCurrentStateInfo.IsName("Click") ||
                        pCurrentStateInfo.IsName("OnClick"))
                    {
                        // Fires at 60% of the click clip instead of its end; for example, at 0.65
                        // the callback runs and the latch blocks every later frame of the same
                        // click.
                        if (pCurrentStateInfo.normalizedTime >= 0.6f && mBroadcastedAnimDoneEvent == false)
                        {
                            mBroadcastedAnimDoneEvent = true;
                            if (OnBagAnimationDone != null)
                            {
                                OnBagAnimationDone();
                            }
                        }
                    }
                }
            }
        }

        public void OnMouseDown()
        {
        }

        public void SetAnimatorState(int inState)
        {
            if (_Animator != null)
            {
                // Fires the Reset trigger before writing the new value, so the controller can
                // leave its current state and act on the new integer.
                _Animator.SetTrigger("Reset");
                _Animator.SetInteger(_AnimParameterId, inState);
                mCurrentState = inState;
            }
        }

        public void SetBagTexture(string inBagId, bool isSlotBag)
        {
            // Material comes from UIBagController by bag ID; only the renderer matching isSlotBag
            // is changed.
            Material mat = UIBagController.Get3DBagMaterialFor(inBagId);

            if (isSlotBag == false)
            {
                _StandardBagRenderer.material = mat;
            }
            else
            {
                _SlotBagRenderer.material = mat;
            }
        }
    }
}
