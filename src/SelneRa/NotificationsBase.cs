/*
 * Base panel for notifications. It plays the show animation and waits _HoldTime seconds, then
 * plays the close animation; when that ends, it reports to CGNotificationManager and destroys
 * itself. OnAnimEnds drives the state through the Anim3D completion callback, while Update counts
 * down the hold and starts the close.
 */
using UnityEngine;

namespace SelneRa
{
    public class NotificationsBase : MonoBehaviour
    {
        public Anim3D _TweenAnimator;
        public Notification _Notification;

        /// <summary>
        /// True only after the show animation has finished; the end of any other animation sets it
        /// back to false.
        /// </summary>
        [HideInInspector]
        public bool _IsShowing;
        
        public bool _WaitHoldTime;
        /// <summary>
        /// Seconds of hold time left; a value above 0 means the countdown is running.
        /// </summary>
        protected float mElpasedTime;
        public float _HoldTime = 2f;


        public string _ShowAnimName = "In";
        public string _CloseAnimName = "Out";

        protected virtual void Start()
        {
            if(_TweenAnimator == null)
            {
                Debug.LogError("Please assign the anim3d component to idetify anim complete states");
                return;
            }

            _TweenAnimator._OnAnimationDone.AddListener(OnAnimEnds);
        }

        protected virtual void Update()
        {
            if(mElpasedTime > 0)
            {
                mElpasedTime -= Time.deltaTime;
                if(mElpasedTime <= 0)
                {
                    CloseNotification();
                }
            }
        }

        public virtual void OpenNotification()
        {
            if(_TweenAnimator == null)
            {
                Debug.LogError("Anim component reference is missing to open notification");
                return;
            }

            if (!_TweenAnimator.IsPlaying(_ShowAnimName))
            {
                _TweenAnimator.Play(_ShowAnimName);
            }
        }

        public virtual void CloseNotification()
        {
            if(_TweenAnimator == null)
            {
                Debug.LogError("Anim component reference is missing to close notification");
                return;
            }

            // If the show animation has not finished, no close animation plays and the panel goes
            // straight to the close-end path, which removes it at once.
            if (_IsShowing)
            {
                _TweenAnimator.Play(_CloseAnimName);
            }
            else
            {
                OnAnimEnds(_TweenAnimator, _CloseAnimName);
            }
        }

        void OnAnimEnds(Anim3D anim3d, string animName)
        {
            _IsShowing = animName == _ShowAnimName;
            
            // With _WaitHoldTime set, an animation end that arrives while hold time remains is
            // ignored, so the panel closes only after Update runs the hold down.
            if(!_WaitHoldTime || mElpasedTime <= 0)
            {
                if (animName == _ShowAnimName)
                {
                    //Start hold time for closing
                    mElpasedTime = _HoldTime;
                }
                else if (animName == _CloseAnimName)
                {
                    //Notify manager for destorying
                    CGNotificationManager.OnNotificationDone(this);

                    // The listener is detached before Destroy, so the animator no longer calls
                    // back into this object.
                    _TweenAnimator._OnAnimationDone.RemoveListener(OnAnimEnds);

                    Destroy(gameObject);
                }
            }
        }

        void OnDestroy()
        {

        }
    }
}
