/*
 * Plays a named sound through AudioController on the chosen pool, then moves the returned source's
 * pitch to _AudioScale over _TransitionTime after waiting _StartDelay, optionally stopping the
 * sound at the end.
 */
using UnityEngine;
using System.Collections;
using SelneRa;

public class CGTweenPitch : MonoBehaviour
{
    public string _SoundName;
    public string _Category = "SFX";

	public bool _StopWhenDone = false;
	public float _StartDelay = 0;
	public float _TransitionTime = 0;
	[Range(-3.0f, 3.0f)]
	public float _AudioScale;
	public Direction _Direction;

	private AudioSource mSource;
    public Pool _AudioPool = Pool.SFX;


    public void PlayAndTween(bool loop)
    {
        if (_AudioPool == Pool.Music)
        {
            Tween(AudioController.PlayMusic(_SoundName, _Category, loop));
        }
        else if (_AudioPool == Pool.SFX)
        {
			Tween (AudioController.PlaySFX (_SoundName, loop, _Category));
        }
        else 
        {
			Tween (AudioController.PlayVO (_SoundName, loop, _Category));
        }
    }


    public void Tween(AudioSource source)
    {
        mSource = source;

        if (mSource != null)
        {
            // The coroutine is started by name, so the method must keep the name AudioPitchScale.
            StartCoroutine("AudioPitchScale");
        }
        else
        {
            CGDebug.LogError("Audio Source in null");
        }
    }


    IEnumerator AudioPitchScale()
	{
		float deltaPitch = 0;
		float currentPitch = mSource.pitch;

		if (_Direction == Direction.Down)
		{
			// Both directions give the same step, (target - current) / steps; for example pitch 1,
			// target 0.5, time 1 s and fixedDeltaTime 0.02 give 50 steps of -0.01.
			deltaPitch = ((currentPitch - _AudioScale) / (_TransitionTime / Time.fixedDeltaTime)) * -1;
		}
		if (_Direction == Direction.Up)
		{
			deltaPitch = ((_AudioScale - currentPitch) / (_TransitionTime / Time.fixedDeltaTime));
		}

		yield return new WaitForSeconds(_StartDelay);

		for (int count = (int)(_TransitionTime / Time.fixedDeltaTime) ; count > 0; --count)
		{
			currentPitch += deltaPitch;
			mSource.pitch = currentPitch;
			yield return null;
		}

		// Snaps to the exact target, since the truncated step count and float additions can stop
		// short of it.
		currentPitch = _AudioScale;
		mSource.pitch = currentPitch;

		if (_StopWhenDone)
		{
            AudioController.Stop(mSource);
		}
	}

	public enum Direction
	{
		Up,
		Down
	}

    public enum Pool
    {
        SFX,
        Music,
        VO
    }
}
