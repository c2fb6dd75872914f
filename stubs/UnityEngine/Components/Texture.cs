// Stand-in for the Unity engine: textures, render textures and the PNG writer behind EncodeToPNG.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		RGBA32 = 4,
		ARGB32 = 5,
	}

	public enum RenderTextureFormat
	{
		RGB565 = 4,
		Default = 7
	}

	public enum RenderTextureReadWrite
	{
		Default = 0,
	}

	public class Texture : Object
	{
		protected int m_Width;
		protected int m_Height;

		public virtual int width
		{
			get { return m_Width; }
			set { m_Width = value; }
		}

		public virtual int height
		{
			get { return m_Height; }
			set { m_Height = value; }
		}
	}

	public class Texture2D : Texture
	{
		Color[] m_Pixels;
		int m_Owner;

		// Instantiate copies fields shallowly: a copy takes its own pixel buffer on first use.
		Color[] Pixels
		{
			get
			{
				if (m_Owner != GetInstanceID())
				{
					m_Owner = GetInstanceID();
					m_Pixels = (Color[])m_Pixels.Clone();
				}
				return m_Pixels;
			}
		}


		public Texture2D() : this(1, 1)
		{
		}

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			m_Width = Math.Max(0, width);
			m_Height = Math.Max(0, height);
			m_Pixels = new Color[m_Width * m_Height];
			m_Owner = GetInstanceID();
		}

		public override int width
		{
			get { return m_Width; }
			set { throw new Exception("Texture2D width can't be set; use Resize"); }
		}

		public override int height
		{
			get { return m_Height; }
			set { throw new Exception("Texture2D height can't be set; use Resize"); }
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
				Pixels[y * m_Width + x] = color;
		}

		/// <summary>
		/// This is empty: SetPixel already writes the buffer that EncodeToPNG reads, whereas Unity
		/// needs Apply to upload pixel changes to the GPU.
		/// </summary>
		public void Apply()
		{
		}

		public void ReadPixels(Rect source, int destX, int destY)
		{
			ReadPixels(source, destX, destY, true);
		}

		// Copies from the active render texture (its clear color: nothing is drawn) or from the blank black screen.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			RenderTexture rt = RenderTexture.active;
			Color c = rt != null ? rt.m_ClearColor : Color.black;
			int w = (int)source.width;
			int h = (int)source.height;
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					SetPixel(destX + x, destY + y, c);
		}

		public byte[] EncodeToPNG()
		{
			return PngWriter.Encode(m_Width, m_Height, Pixels);
		}
	}

	public class RenderTexture : Texture
	{
		static RenderTexture s_Active;

		bool m_Created;
		internal Color m_ClearColor = new Color(0, 0, 0, 0);

		public RenderTexture() : this(256, 256, 0)
		{
		}

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default)
		{
		}

		/// <summary>
		/// depth, format and readWrite are ignored and not kept; only the size is stored.
		/// </summary>
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			m_Width = width;
			m_Height = height;
		}

		public static RenderTexture active
		{
			get { return s_Active; }
			set { s_Active = value; }
		}


		/// <summary>
		/// This only sets a flag; Unity allocates the texture on the GPU here.
		/// </summary>
		public bool Create()
		{
			m_Created = true;
			return true;
		}

		public bool IsCreated()
		{
			return m_Created;
		}

		public void Release()
		{
			m_Created = false;
		}
	}

	internal static class PngWriter
	{
		static uint[] s_CrcTable;

		internal static uint Crc32(byte[] data, int offset, int count, uint crc = 0)
		{
			if (s_CrcTable == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				s_CrcTable = table;
			}
			crc ^= 0xFFFFFFFFu;
			for (int i = offset; i < offset + count; i++)
				crc = s_CrcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}

		static byte ToByte(float v)
		{
			return (byte)Math.Round(Math.Min(Math.Max(v, 0f), 1f) * 255f);
		}

		// RGBA 8-bit, rows written top first (Unity's pixel rows start at the bottom).
		internal static byte[] Encode(int width, int height, Color[] pixels)
		{
			return Encode(width, height, pixels, new Color(0, 0, 0, 0));
		}

		static byte[] Encode(int width, int height, Color[] pixels, Color fill)
		{
			width = Math.Max(width, 1);
			height = Math.Max(height, 1);
			byte[] raw = new byte[height * (width * 4 + 1)];
			int p = 0;
			for (int row = height - 1; row >= 0; row--)
			{
				raw[p++] = 0;
				for (int x = 0; x < width; x++)
				{
					int i = row * width + x;
					Color c = pixels != null && i < pixels.Length ? pixels[i] : fill;
					raw[p++] = ToByte(c.r);
					raw[p++] = ToByte(c.g);
					raw[p++] = ToByte(c.b);
					raw[p++] = ToByte(c.a);
				}
			}
			byte[] compressed;
			using (MemoryStream ms = new MemoryStream())
			{
				using (ZLibStream z = new ZLibStream(ms, CompressionLevel.Optimal, true))
					z.Write(raw, 0, raw.Length);
				compressed = ms.ToArray();
			}
			using (MemoryStream png = new MemoryStream())
			{
				png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
				byte[] ihdr = new byte[13];
				WriteBE(ihdr, 0, (uint)width);
				WriteBE(ihdr, 4, (uint)height);
				ihdr[8] = 8;
				ihdr[9] = 6;
				WriteChunk(png, "IHDR", ihdr);
				WriteChunk(png, "IDAT", compressed);
				WriteChunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		internal static byte[] Blank(int width, int height)
		{
			return Encode(width, height, null, Color.black);
		}

		static void WriteBE(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] len = new byte[4];
			WriteBE(len, 0, (uint)data.Length);
			s.Write(len, 0, 4);
			byte[] body = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++)
				body[i] = (byte)type[i];
			Array.Copy(data, 0, body, 4, data.Length);
			s.Write(body, 0, body.Length);
			byte[] crc = new byte[4];
			WriteBE(crc, 0, Crc32(body, 0, body.Length));
			s.Write(crc, 0, 4);
		}
	}
}
