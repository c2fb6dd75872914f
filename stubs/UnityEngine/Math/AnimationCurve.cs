// Stand-in for the Unity engine: AnimationCurve and Keyframe, a curve of keys evaluated by cubic Hermite interpolation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keyframe carries only time, value and the two tangents, so unlike Unity there are no
	/// weights, and Evaluate treats every segment as an unweighted cubic Hermite span between
	/// neighbouring keys.
	/// </summary>
	public struct Keyframe
	{
		private float m_Time;
		private float m_Value;
		private float m_InTangent;
		private float m_OutTangent;

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
	}

	[Serializable]
	public class AnimationCurve : IEquatable<AnimationCurve>
	{
		private readonly List<Keyframe> m_Keys = new List<Keyframe>();

		public AnimationCurve()
		{
		}

		// Keys outside the curve's time range clamp to the first/last value.
		public float Evaluate(float time)
		{
			int count = m_Keys.Count;
			if (count == 0)
			{
				return 0f;
			}
			if (count == 1 || time <= m_Keys[0].time)
			{
				return m_Keys[0].value;
			}
			if (time >= m_Keys[count - 1].time)
			{
				return m_Keys[count - 1].value;
			}
			int i = 1;
			while (m_Keys[i].time < time)
			{
				i++;
			}
			Keyframe k0 = m_Keys[i - 1];
			Keyframe k1 = m_Keys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f)
			{
				return k1.value;
			}
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return k0.value;
			}
			float t = (time - k0.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}

		public override bool Equals(object o) { return Equals(o as AnimationCurve); }

		public bool Equals(AnimationCurve other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			if (other.m_Keys.Count != m_Keys.Count)
			{
				return false;
			}
			for (int i = 0; i < m_Keys.Count; i++)
			{
				if (!m_Keys[i].Equals(other.m_Keys[i]))
				{
					return false;
				}
			}
			return true;
		}

		public override int GetHashCode() { return m_Keys.Count; }
	}
}
