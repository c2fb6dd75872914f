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
	}
}
