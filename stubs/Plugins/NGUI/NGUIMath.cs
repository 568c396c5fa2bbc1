// Stand-in for NGUI (Tasharen): NGUIMath.HexToColor, an 0xRRGGBBAA value to a Color.
using UnityEngine;

public static class NGUIMath
{
	public static Color HexToColor(uint val)
	{
		const uint mask = 0xFF;
		float r = ((val >> 24) & mask) / 255f;
		float g = ((val >> 16) & mask) / 255f;
		float b = ((val >> 8) & mask) / 255f;
		float a = (val & mask) / 255f;
		return new Color(r, g, b, a);
	}
}
