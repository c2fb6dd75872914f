/*
 * Plays a random idle clip on each call: Idle1 most of the time, otherwise Juggle or Warmup with
 * equal odds, about 10 percent each.
 */
using UnityEngine;

public class ProtoPlayerUIAnimationManager : MonoBehaviour
{
    public Animation anim;

    public void PlayNextIdle()
    {
        string animName;
        if (Random.value > 0.8f)
        {
            if (Random.value > 0.5f)
            {
                animName = "Juggle";
            }
            else
            {
                animName = "Warmup";
            }
        }
        else
        {
            animName = "Idle1";
        }

        anim.Play(animName);
    }
}
