// Stand-in for the Unity engine: Random, a seedable xorshift128 generator shared by the game.
using System;

namespace UnityEngine
{
	public static class Random
	{
		[Serializable]
		public struct State
		{
			internal uint s0;
			internal uint s1;
			internal uint s2;
			internal uint s3;
		}

		private static State s_State = Seeded(Environment.TickCount);
		private static int s_Seed;

		private static State Seeded(int seed)
		{
			s_Seed = seed;
			State st = new State();
			st.s0 = (uint)seed;
			st.s1 = st.s0 * 1812433253u + 1u;
			st.s2 = st.s1 * 1812433253u + 1u;
			st.s3 = st.s2 * 1812433253u + 1u;
			return st;
		}

		public static void InitState(int seed)
		{
			s_State = Seeded(seed);
		}

		[Obsolete("Deprecated. Use InitState() function or Random.state property instead.")]
		public static int seed
		{
			get { return s_Seed; }
			set { InitState(value); }
		}

		public static State state
		{
			get { return s_State; }
			set { s_State = value; }
		}

		private static uint NextUInt()
		{
			uint t = s_State.s0;
			t ^= t << 11;
			t ^= t >> 8;
			s_State.s0 = s_State.s1;
			s_State.s1 = s_State.s2;
			s_State.s2 = s_State.s3;
			s_State.s3 = s_State.s3 ^ (s_State.s3 >> 19) ^ t;
			return s_State.s3;
		}

		// In [0, 1], both ends included.
		public static float value
		{
			get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
		}

		// Both ends included.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// min included, max excluded; equal bounds give min.
		public static int Range(int min, int max)
		{
			if (min == max)
			{
				return min;
			}
			if (min < max)
			{
				return (int)(min + (long)(NextUInt() % (uint)((long)max - min)));
			}
			return (int)(min - (long)(NextUInt() % (uint)((long)min - max)));
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (p.sqrMagnitude <= 1f)
					{
						return p;
					}
				}
			}
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				while (true)
				{
					Vector2 p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
					if (p.sqrMagnitude <= 1f)
					{
						return p;
					}
				}
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 p = insideUnitSphere;
					float sqr = p.sqrMagnitude;
					if (sqr > 1E-06f)
					{
						return p / Mathf.Sqrt(sqr);
					}
				}
			}
		}

		public static Quaternion rotation
		{
			get { return rotationUniform; }
		}

		public static Quaternion rotationUniform
		{
			get
			{
				float u1 = value;
				float u2 = value * 2f * Mathf.PI;
				float u3 = value * 2f * Mathf.PI;
				float a = Mathf.Sqrt(1f - u1);
				float b = Mathf.Sqrt(u1);
				return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
			}
		}

		public static Color ColorHSV()
		{
			return ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
		}

		public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
		{
			Color c = Color.HSVToRGB(Mathf.Lerp(hueMin, hueMax, value), Mathf.Lerp(saturationMin, saturationMax, value), Mathf.Lerp(valueMin, valueMax, value));
			c.a = Mathf.Lerp(alphaMin, alphaMax, value);
			return c;
		}
	}
}
