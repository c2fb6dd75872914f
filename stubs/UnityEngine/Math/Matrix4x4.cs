// Stand-in for the Unity engine: Matrix4x4, a 4x4 transform matrix (column vectors, m<row><column>).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Keeps the sixteen entries as fields named m&lt;row&gt;&lt;column&gt;. The one-index indexer
	/// counts down each column, so index 6 is row 2 of column 1 (m21), and the two-index indexer
	/// turns (row, column) into row + column * 4, which SetColumn, the product and equality all go
	/// through. A default Matrix4x4 is all zeros, while Translate, Scale and Rotate start from
	/// identity.
	/// </summary>
	public struct Matrix4x4 : IEquatable<Matrix4x4>
	{
		public float m00;
		public float m10;
		public float m20;
		public float m30;
		public float m01;
		public float m11;
		public float m21;
		public float m31;
		public float m02;
		public float m12;
		public float m22;
		public float m32;
		public float m03;
		public float m13;
		public float m23;
		public float m33;

		public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
		{
			m00 = column0.x; m10 = column0.y; m20 = column0.z; m30 = column0.w;
			m01 = column1.x; m11 = column1.y; m21 = column1.z; m31 = column1.w;
			m02 = column2.x; m12 = column2.y; m22 = column2.z; m32 = column2.w;
			m03 = column3.x; m13 = column3.y; m23 = column3.z; m33 = column3.w;
		}

		public float this[int row, int column]
		{
			get { return this[row + column * 4]; }
			set { this[row + column * 4] = value; }
		}

		// Column-major index.
		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return m00;
					case 1: return m10;
					case 2: return m20;
					case 3: return m30;
					case 4: return m01;
					case 5: return m11;
					case 6: return m21;
					case 7: return m31;
					case 8: return m02;
					case 9: return m12;
					case 10: return m22;
					case 11: return m32;
					case 12: return m03;
					case 13: return m13;
					case 14: return m23;
					case 15: return m33;
					default: throw new IndexOutOfRangeException("Matrix4x4 entry " + index + " is not in 0..15.");
				}
			}
			set
			{
				switch (index)
				{
					case 0: m00 = value; break;
					case 1: m10 = value; break;
					case 2: m20 = value; break;
					case 3: m30 = value; break;
					case 4: m01 = value; break;
					case 5: m11 = value; break;
					case 6: m21 = value; break;
					case 7: m31 = value; break;
					case 8: m02 = value; break;
					case 9: m12 = value; break;
					case 10: m22 = value; break;
					case 11: m32 = value; break;
					case 12: m03 = value; break;
					case 13: m13 = value; break;
					case 14: m23 = value; break;
					case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException("Matrix4x4 entry " + index + " is not in 0..15.");
				}
			}
		}

		public static Matrix4x4 identity
		{
			get { return new Matrix4x4(new Vector4(1f, 0f, 0f, 0f), new Vector4(0f, 1f, 0f, 0f), new Vector4(0f, 0f, 1f, 0f), new Vector4(0f, 0f, 0f, 1f)); }
		}

		public void SetColumn(int index, Vector4 column)
		{
			this[0, index] = column.x;
			this[1, index] = column.y;
			this[2, index] = column.z;
			this[3, index] = column.w;
		}

		public static Matrix4x4 Translate(Vector3 vector)
		{
			Matrix4x4 m = identity;
			m.m03 = vector.x;
			m.m13 = vector.y;
			m.m23 = vector.z;
			return m;
		}

		public static Matrix4x4 Scale(Vector3 vector)
		{
			Matrix4x4 m = identity;
			m.m00 = vector.x;
			m.m11 = vector.y;
			m.m22 = vector.z;
			return m;
		}

		public static Matrix4x4 Rotate(Quaternion q)
		{
			Matrix4x4 m = identity;
			Vector3 c0 = q * Vector3.right;
			Vector3 c1 = q * Vector3.up;
			Vector3 c2 = q * Vector3.forward;
			m.SetColumn(0, new Vector4(c0.x, c0.y, c0.z, 0f));
			m.SetColumn(1, new Vector4(c1.x, c1.y, c1.z, 0f));
			m.SetColumn(2, new Vector4(c2.x, c2.y, c2.z, 0f));
			return m;
		}

		// Scale first, then rotation, then translation.
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			return Translate(pos) * Rotate(q) * Scale(s);
		}

		public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
		{
			Matrix4x4 res = new Matrix4x4();
			for (int r = 0; r < 4; r++)
			{
				for (int c = 0; c < 4; c++)
				{
					res[r, c] = lhs[r, 0] * rhs[0, c] + lhs[r, 1] * rhs[1, c] + lhs[r, 2] * rhs[2, c] + lhs[r, 3] * rhs[3, c];
				}
			}
			return res;
		}

		public override bool Equals(object other) { return other is Matrix4x4 && Equals((Matrix4x4)other); }

		public bool Equals(Matrix4x4 other)
		{
			for (int i = 0; i < 16; i++)
			{
				if (this[i] != other[i])
				{
					return false;
				}
			}
			return true;
		}

		public override int GetHashCode()
		{
			HashCode hash = new HashCode();
			for (int i = 0; i < 16; i++)
			{
				hash.Add(this[i]);
			}
			return hash.ToHashCode();
		}
	}
}
