// Stand-in for the Unity engine: Mathf, the float math helpers.
using System;

namespace UnityEngine
{
	public struct Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public static readonly float Epsilon = float.Epsilon;

		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Exp(float power) { return (float)Math.Exp(power); }
		public static float Log(float f, float p) { return (float)Math.Log(f, p); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		// Unity rounds halves to the even number.
		public static float Round(float f) { return (float)Math.Round(f, MidpointRounding.ToEven); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				return min;
			}
			return value > max ? max : value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
			{
				return min;
			}
			return value > max ? max : value;
		}

		public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

		// Equal within a hundred-thousandth of the larger magnitude, or of 1 for values smaller than 1.
		public static bool Approximately(float a, float b)
		{
			float scale = Max(1f, Max(Abs(a), Abs(b)));
			return Abs(a - b) <= 1e-5f * scale;
		}

		// t wrapped into [0, length): Repeat(370, 360) is 10, Repeat(-30, 360) is 330.
		public static float Repeat(float t, float length)
		{
			float rest = t % length;
			if (rest < 0f)
			{
				rest += length;
			}
			// A tiny negative rest plus length can round up to length itself.
			return rest < length ? rest : 0f;
		}

		// Runs from 0 up to length and back down to 0 as t grows, every 2 * length.
		public static float PingPong(float t, float length)
		{
			float phase = Repeat(t, 2f * length);
			return phase <= length ? phase : 2f * length - phase;
		}

		// How far value lies along the way from a to b, as a fraction within [0, 1]; 0 when a equals b.
		public static float InverseLerp(float a, float b, float value)
		{
			if (a == b)
			{
				return 0f;
			}
			return Clamp01((value - a) / (b - a));
		}
	}
}
