/*
 * Cycles a renderer through randomly chosen materials at a fixed interval, then stops either at
 * once or after a slowdown of a set number of flips. When it stops it shows a final material and,
 * half a second later, raises OnFlippingStopped with the caller's user data. Update runs two
 * timers, and the slowdown timer takes priority over the normal flip timer. StopAfterSlowingDown
 * therefore switches modes just by setting that timer, but it only has an effect after Play has
 * set the playing flag.
 */
using UnityEngine;
using System.Collections;
using System;

public class RendererMaterialsFlipper : MonoBehaviour
{
	[Serializable]
	public class MaterialTextureMapping
	{
		public Renderer _Renderer;
		public Material[] _Materials;

		/// <summary>
		/// -1 means there is no previous pick, so the first roll is never rejected.
		/// </summary>
		private int mPreviousTextureIdx = -1;

		/// <summary>
		/// Re-rolls while the index equals the previous pick so that consecutive flips differ; with
		/// a single material the loop exits after one roll.
		/// </summary>
		public void UpdateTexture()
		{
			int textureIdx;

			do
			{
				textureIdx = UnityEngine.Random.Range(0, _Materials.Length);
			}
			while(textureIdx == mPreviousTextureIdx && _Materials.Length > 1);

			mPreviousTextureIdx = textureIdx;

			_Renderer.material = _Materials[textureIdx];
		}
	}

	public MaterialTextureMapping _MatTextureMapping;
	public float _FlippingSpeed = 0.2f;
	public bool _PlayOnAwake;

	public float _Slowdown = 0.5f;
	public int _SlowdownFlipcounts = 3;

	public Action<System.Object> OnFlippingStopped;

	private float mFlipTimer;
	private float mSlowdownTimer;
	private bool mIsPlaying;
	private int mSlowdownFlippedCount;
	private Material mFinalMaterial;
	private System.Object mUserdata = null;

	void Start()
	{
		if (_PlayOnAwake == true)
			Play();
	}

	void Update()
	{
		if (mIsPlaying == true)
		{
			// With _Slowdown 0.5 and _SlowdownFlipcounts 3, flips happen at about 0.5, 1.0 and 1.5
			// s, and the third one is immediately replaced by the final material. The timer is
			// then left below zero, so neither branch runs again.
			if (mSlowdownTimer > 0)
			{
				mSlowdownTimer -= Time.deltaTime;
				if (mSlowdownTimer < 0)
				{
					_MatTextureMapping.UpdateTexture();
					mSlowdownFlippedCount++;
					if (mSlowdownFlippedCount == _SlowdownFlipcounts)
					{
						_MatTextureMapping._Renderer.material = mFinalMaterial;
						StartCoroutine(DelayedCallback());
					}
					else
					{
						mSlowdownTimer = _Slowdown;
					}
				}
			}
			else if(mFlipTimer > 0)
			{
				mFlipTimer -= Time.deltaTime;
				if (mFlipTimer < 0)
				{
					_MatTextureMapping.UpdateTexture();
					mFlipTimer = _FlippingSpeed;
				}
			}
		}
	}

	public void Play()
	{
		mIsPlaying = true;
		mFlipTimer = _FlippingSpeed;
		mSlowdownFlippedCount = 0;
		// Clears data from an earlier stop so it is not passed to the next callback.
		mUserdata = null;
	}

	public void StopImmediately(Material finalMaterial)
	{
		mIsPlaying = false;
		mFlipTimer = 0;
		if (finalMaterial != null)
			_MatTextureMapping._Renderer.material = finalMaterial;

		StartCoroutine(DelayedCallback());
	}

	public void StopAfterSlowingDown(Material finalMaterial, System.Object inUserData)
	{
		mSlowdownTimer = _Slowdown;
		mFlipTimer = 0;
		mFinalMaterial = finalMaterial;
		mUserdata = inUserData;
	}

	IEnumerator DelayedCallback()
	{
		// make a gap between the final & result state
		yield return new WaitForSeconds(0.5f);

		if (OnFlippingStopped != null)
			OnFlippingStopped(mUserdata);
	}
}
