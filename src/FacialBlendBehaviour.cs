/*
 * Serializable data tree: a blend ID maps to animation categories, each category holds animation
 * types, and each type lists one face AnimationClip per gender string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FacialBlendBehaviour
{
	public string _BlendID;
	public List<BlendAnimationInfo> _BlendAnimationInfo;

	[Serializable]
	public class BlendAnimationInfo
	{
		public string animationCategory;
		public List<BlendClipInfo> _BlendClipInfo;

		[Serializable]
		public class BlendClipInfo
		{
			public string animationType;
			public List<GenderInfo> _Gender;

			[Serializable]
			public class GenderInfo
			{
				/// <summary>
				/// New entries start as "Male" until set otherwise.
				/// </summary>
				public string _Gender = "Male";
				public AnimationClip faceAnimation;
			}
		}
	}

}
