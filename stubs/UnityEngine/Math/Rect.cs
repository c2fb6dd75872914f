// Stand-in for the Unity engine: Rect, a 2D rectangle value.
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Rect : IEquatable<Rect>
	{
		float mX;
		float mY;
		float mWidth;
		float mHeight;

		public Rect(float x, float y, float width, float height)
		{
			mX = x;
			mY = y;
			mWidth = width;
			mHeight = height;
		}

		public float x { get { return mX; } set { mX = value; } }
		public float y { get { return mY; } set { mY = value; } }
		public float width { get { return mWidth; } set { mWidth = value; } }
		public float height { get { return mHeight; } set { mHeight = value; } }

		// Whether a point lies inside, the far edges excluded.
		public bool Contains(Vector2 point)
		{
			return point.x >= mX && point.x < mX + mWidth && point.y >= mY && point.y < mY + mHeight;
		}

		public override bool Equals(object other) { return other is Rect && Equals((Rect)other); }
		/// <summary>
		/// Uses ==, so a Rect holding NaN never equals itself here, unlike Unity, which compares
		/// with float.Equals.
		/// </summary>
		public bool Equals(Rect other) { return mX == other.mX && mY == other.mY && mWidth == other.mWidth && mHeight == other.mHeight; }
		public override int GetHashCode() { return HashCode.Combine(mX, mY, mWidth, mHeight); }

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
		}
	}
}
