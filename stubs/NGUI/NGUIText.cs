// Stand-in for NGUI: NGUIText's colour parsing of "RRGGBB" hex text.
using UnityEngine;

/// <summary>
/// Each pair of hex digits becomes one colour channel from 0 to 1, and alpha is always 1.
/// </summary>
public static class NGUIText
{
	public static int HexToDecimal(char ch)
	{
		if (ch >= '0' && ch <= '9')
			return ch - '0';
		if (ch >= 'a' && ch <= 'f')
			return ch - 'a' + 10;
		if (ch >= 'A' && ch <= 'F')
			return ch - 'A' + 10;
		return 0xF;
	}

	public static Color ParseColor(string text, int offset)
	{
		return ParseColor24(text, offset);
	}

	public static Color ParseColor24(string text, int offset)
	{
		int r = (HexToDecimal(text[offset]) << 4) | HexToDecimal(text[offset + 1]);
		int g = (HexToDecimal(text[offset + 2]) << 4) | HexToDecimal(text[offset + 3]);
		int b = (HexToDecimal(text[offset + 4]) << 4) | HexToDecimal(text[offset + 5]);
		return new Color(r / 255f, g / 255f, b / 255f, 1f);
	}
}
