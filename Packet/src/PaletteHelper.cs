/*
 * Maps named palette colours to hex strings, short codes and Unity colours, and converts each
 * colour to CIELAB so colours can be compared by perceptual distance. Every colorTable entry is
 * built by the nested ColorInfo constructor during static initialisation. That constructor parses
 * the hex digits into a Color32 and then derives a Lab value through XYZ: sRGB linearisation, then
 * the sRGB-to-XYZ matrix, then the Lab pivot. Name lookups cut a palette name down to the part
 * after its last underscore and then consult colorTable, falling back to the raw name or to white
 * when the name is unknown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class PaletteHelper
{
	/// <summary>
	/// One palette entry, holding its hex string, its short code, and the Color32 and Lab values
	/// derived from the hex once at construction so later distance checks never re-parse it.
	/// </summary>
	public class ColorInfo
	{
		public string hex;
		public string abridged;
		public Color32 color;
		public Lab lab;

		/// <summary>
		/// Reads hex as RRGGBB with no leading '#', parsing characters 0-1, 2-3 and 4-5 in base 16,
		/// so "9966CC" gives r=153, g=102, b=204 with alpha fixed at 255. A string shorter than six
		/// characters throws ArgumentOutOfRangeException and non-hex digits throw FormatException;
		/// because colorTable calls this from a static initializer, such an entry would make the
		/// first use of PaletteHelper's statics fail.
		/// </summary>
		public ColorInfo(string hex, string abridged)
		{
			this.hex = hex;
			this.abridged = abridged;
			// Color parsing
			var r = Convert.ToByte(hex.Substring(0, 2), 16);
			var g = Convert.ToByte(hex.Substring(2, 2), 16);
			var b = Convert.ToByte(hex.Substring(4, 2), 16);
			this.color = new Color32(r, g, b, (byte) 255);
			this.lab = new Lab(this.color);
		}

		/// <summary>
		/// Squared Euclidean distance in Lab, which is the CIE76 colour difference squared.
		/// Skipping the square root keeps the same ordering as GetColorDistance at lower cost.
		/// Example: black is Lab (0,0,0) and white is about (100,0,0), giving about 10000.
		/// </summary>
		public static double GetColorDistance2(Lab c1, Lab c2 ){
			var deltaL = c1.L - c2.L;
			var deltaA = c1.A - c2.A;
			var deltaB = c1.B - c2.B;
			var c1c2DistanceSquare = deltaL * deltaL + deltaA * deltaA + deltaB * deltaB;

			return c1c2DistanceSquare;
		}

		/// <summary>
		/// The true CIE76 distance, so black to white comes out near 100.
		/// </summary>
		public static double GetColorDistance( Lab c1, Lab c2 ){
			return Math.Sqrt(GetColorDistance2 (c1, c2));
		}
	}

	/// <summary>
	/// Keyed by full colour name with the default case-sensitive comparer, so "Red" matches but
	/// "red" does not. Some keys share a hex value (Aqua and Cyan, Fuchsia and Magenta), so a
	/// colour does not map back to a single name.
	/// </summary>
	public static Dictionary<string, ColorInfo> colorTable = new Dictionary<string, ColorInfo>(){
	    { "AliceBlue", new ColorInfo("F0F8FF", "AB")},
		{ "Amethyst", new ColorInfo("9966CC", "At")},
		{ "AntiqueBrass", new ColorInfo("CD9575", "ABr")},
		{ "AntiqueWhite", new ColorInfo("FAEBD7", "AW")},
		{ "Aqua", new ColorInfo("00FFFF", "A")},
		{ "Aquamarine", new ColorInfo("7FFFD4", "Am")},
		{ "ArmyGreen", new ColorInfo("4B5320", "AG")},
		{ "Azure", new ColorInfo("F0FFFF", "Az")},
		{ "Bazaar", new ColorInfo("98777B", "Bz")},
		{ "Beige", new ColorInfo("F5F5DC", "Bg")},
		{ "Bisque", new ColorInfo("FFE4C4", "Bq")},
		{ "Bistre", new ColorInfo("3D2B1F", "Bt")},
		{ "Black", new ColorInfo("000000", "Bk")},
		{ "BlackLeatherJacket", new ColorInfo("253529", "BJ")},
		{ "BlanchedAlmond", new ColorInfo("FFEBCD", "BAd")},
		{ "BlazeOrange", new ColorInfo("FF6700", "BO")},
		{ "Blue", new ColorInfo("0000FF", "B")},
		{ "BlueViolet", new ColorInfo("8A2BE2", "BV")},
		{ "Blush", new ColorInfo("DE5D83", "Bs")},
		{ "Brown", new ColorInfo("A52A2A", "Br")},
		{ "BurlyWood", new ColorInfo("DEB887", "BWd")},
		{ "CadetBlue", new ColorInfo("5F9EA0", "CB")},
		{ "CarminePink", new ColorInfo("EB4C42", "CP")},
		{ "Chartreuse", new ColorInfo("7FFF00", "Ct")},
		{ "Chocolate", new ColorInfo("D2691E", "Ch")},
		{ "Cinereous", new ColorInfo("98817B", "Cn")},
		{ "Citrine", new ColorInfo("E4D00A", "Ctr")},
		{ "Coffee", new ColorInfo("6F4E37", "Cf")},
		{ "CoolGrey", new ColorInfo("8C92AC", "CG")},
		{ "Copper", new ColorInfo("B87333", "Cop")},
		{ "CopperRose", new ColorInfo("996666", "CopR")},
		{ "Coral", new ColorInfo("FF7F50", "Co")},
		{ "CornflowerBlue", new ColorInfo("6495ED", "CfB")},
		{ "Cornsilk", new ColorInfo("FFF8DC", "CS")},
		{ "Crimson", new ColorInfo("DC143C", "Cr")},
		{ "Cyan", new ColorInfo("00FFFF", "C")},
		{ "DarkBlue", new ColorInfo("00008B", "DB")},
		{ "DarkBrown", new ColorInfo("654321", "DBr")},
		{ "DarkCyan", new ColorInfo("008B8B", "DC")},
		{ "DarkElectricBlue", new ColorInfo("536878", "DEB")},
		{ "DarkGoldenrod", new ColorInfo("B8860B", "DGr")},
		{ "DarkGray", new ColorInfo("A9A9A9", "DX")},
		{ "DarkGreen", new ColorInfo("006400", "DG")},
		{ "DarkKhaki", new ColorInfo("BDB76B", "DK")},
		{ "DarkLava", new ColorInfo("483C32", "DLv")},
		{ "DarkLavender", new ColorInfo("734F96", "DL")},
		{ "DarkMagenta", new ColorInfo("8B008B", "DM")},
		{ "DarkOliveGreen", new ColorInfo("556B2F", "DOvG")},
		{ "DarkOrange", new ColorInfo("FF8C00", "DO")},
		{ "DarkOrchid", new ColorInfo("9932CC", "DOc")},
		{ "DarkPurple", new ColorInfo("301934", "DP")},
		{ "DarkRed", new ColorInfo("8B0000", "DR")},
		{ "DarkSalmon", new ColorInfo("E9967A", "DS")},
		{ "DarkSeaGreen", new ColorInfo("8FBC8F", "DSeG")},
		{ "DarkSienna", new ColorInfo("3C1414", "DSn")},
		{ "DarkSlateBlue", new ColorInfo("483D8B", "DSB")},
		{ "DarkSlateGray", new ColorInfo("2F4F4F", "DSX")},
		{ "DarkTurquoise", new ColorInfo("00CED1", "DT")},
		{ "DarkViolet", new ColorInfo("9400D3", "DV")},
		{ "DavysGrey", new ColorInfo("555555", "DvX")},
		{ "DeepPink", new ColorInfo("FF1493", "DPn")},
		{ "DeepSkyBlue", new ColorInfo("00BFFF", "DKB")},
		{ "DimGray", new ColorInfo("696969", "DmX")},
		{ "DodgerBlue", new ColorInfo("1E90FF", "DgB")},
		{ "Eggplant", new ColorInfo("614051", "EP")},
		{ "FieldDrab", new ColorInfo("6C541E", "FD")},
		{ "FireBrick", new ColorInfo("B22222", "FB")},
		{ "FlamingoPink", new ColorInfo("FC8EAC", "FP")},
		{ "FloralWhite", new ColorInfo("FFFAF0", "FW")},
		{ "ForestGreen", new ColorInfo("228B22", "FG")},
		{ "Fuchsia", new ColorInfo("FF00FF", "F")},
		{ "Gainsboro", new ColorInfo("DCDCDC", "Gb")},
		{ "GhostWhite", new ColorInfo("F8F8FF", "GW")},
		{ "Gold", new ColorInfo("FFD700", "Gd")},
		{ "GoldenBrown", new ColorInfo("996515", "GBr")},
		{ "Goldenrod", new ColorInfo("DAA520", "Gr")},
		{ "Gray", new ColorInfo("808080", "X")},
		{ "GrayAsparagus", new ColorInfo("465945", "XA")},
		{ "Green", new ColorInfo("008000", "G")},
		{ "GreenYellow", new ColorInfo("ADFF2F", "GY")},
		{ "Grullo", new ColorInfo("A99A86", "Gl")},
		{ "Honeydew", new ColorInfo("F0FFF0", "H")},
		{ "HotPink", new ColorInfo("FF69B4", "HPn")},
		{ "HunterGreen", new ColorInfo("355E3B", "HG")},
		{ "IndianRed", new ColorInfo("CD5C5C", "IR")},
		{ "IndianYellow", new ColorInfo("E3A857", "IY")},
		{ "Indigo", new ColorInfo("4B0082", "I")},
		{ "Iris", new ColorInfo("5A4FCF", "Is")},
		{ "Ivory", new ColorInfo("FFFFF0", "Iv")},
		{ "Jet", new ColorInfo("343434", "J")},
		{ "Khaki", new ColorInfo("F0E68C", "K")},
		{ "Lava", new ColorInfo("CF1020", "Lv")},
		{ "Lavender", new ColorInfo("E6E6FA", "L")},
		{ "LavenderBlush", new ColorInfo("FFF0F5", "LU")},
		{ "LavenderPurple", new ColorInfo("967BB6", "LP")},
		{ "LawnGreen", new ColorInfo("7CFC00", "NG")},
		{ "LemonChiffon", new ColorInfo("FFFACD", "LCf")},
		{ "LightBlue", new ColorInfo("ADD8E6", "LB")},
		{ "LightBrown", new ColorInfo("B5651D", "LBr")},
		{ "LightCoral", new ColorInfo("F08080", "LCo")},
		{ "LightCyan", new ColorInfo("E0FFFF", "LC")},
		{ "LightGoldenrodYellow", new ColorInfo("FAFAD2", "LGY")},
		{ "LightGreen", new ColorInfo("90EE90", "LG")},
		{ "LightGrey", new ColorInfo("D3D3D3", "LX")},
		{ "LightPink", new ColorInfo("FFB6C1", "LPn")},
		{ "LightSalmon", new ColorInfo("FFA07A", "LS")},
		{ "LightSeaGreen", new ColorInfo("20B2AA", "LSeG")},
		{ "LightSkyBlue", new ColorInfo("87CEFA", "LKB")},
		{ "LightSlateGray", new ColorInfo("778899", "LSX")},
		{ "LightSteelBlue", new ColorInfo("B0C4DE", "LSB")},
		{ "LightYellow", new ColorInfo("FFFFE0", "LY")},
		{ "Lime", new ColorInfo("00FF00", "Lm")},
		{ "LimeGreen", new ColorInfo("32CD32", "LmG")},
		{ "Linen", new ColorInfo("FAF0E6", "Ln")},
		{ "Lust", new ColorInfo("E62020", "Lst")},
		{ "Magenta", new ColorInfo("FF00FF", "M")},
		{ "Maroon", new ColorInfo("800000", "Mr")},
		{ "MediumAquamarine", new ColorInfo("66CDAA", "MA")},
		{ "MediumBlue", new ColorInfo("0000CD", "MB")},
		{ "MediumOrchid", new ColorInfo("BA55D3", "MO")},
		{ "MediumPurple", new ColorInfo("9370DB", "MP")},
		{ "MediumSeaGreen", new ColorInfo("3CB371", "MSeG")},
		{ "MediumSlateBlue", new ColorInfo("7B68EE", "MSB")},
		{ "MediumSpringBud", new ColorInfo("C9DC87", "MSBd")},
		{ "MediumSpringGreen", new ColorInfo("00FA9A", "MSG")},
		{ "MediumTurquoise", new ColorInfo("48D1CC", "MT")},
		{ "MediumVioletRed", new ColorInfo("C71585", "MVR")},
		{ "MidnightBlue", new ColorInfo("191970", "MnB")},
		{ "MintCream", new ColorInfo("F5FFFA", "MC")},
		{ "MistyRose", new ColorInfo("FFE4E1", "MRs")},
		{ "Moccasin", new ColorInfo("FFE4B5", "Mn")},
		{ "Mustard", new ColorInfo("FFDB58", "Ms")},
		{ "MyrtleGreen", new ColorInfo("317873", "MG")},
		{ "NavajoWhite", new ColorInfo("FFDEAD", "NW")},
		{ "Navy", new ColorInfo("000080", "N")},
		{ "NeonFuchsia", new ColorInfo("FE4164", "NF")},
		{ "OldLace", new ColorInfo("FDF5E6", "OL")},
		{ "OldLavender", new ColorInfo("796878", "OlL")},
		{ "Olive", new ColorInfo("808000", "Ov")},
		{ "OliveDrab", new ColorInfo("6B8E23", "OD")},
		{ "Onyx", new ColorInfo("353839", "Ox")},
		{ "Orange", new ColorInfo("FFA500", "O")},
		{ "OrangeRed", new ColorInfo("FF4500", "OR")},
		{ "Orchid", new ColorInfo("DA70D6", "Oc")},
		{ "OuterSpace", new ColorInfo("414A4C", "OS")},
		{ "PaleBrown", new ColorInfo("987654", "PBr")},
		{ "PaleChestnut", new ColorInfo("DDADAF", "PC")},
		{ "PaleGoldenrod", new ColorInfo("EEE8AA", "PGr")},
		{ "PaleGreen", new ColorInfo("98FB98", "PG")},
		{ "PaleMagenta", new ColorInfo("F984E5", "PM")},
		{ "PaleTurquoise", new ColorInfo("AFEEEE", "PT")},
		{ "PaleVioletRed", new ColorInfo("DB7093", "PVR")},
		{ "PapayaWhip", new ColorInfo("FFEFD5", "PW")},
		{ "PastelBrown", new ColorInfo("836953", "PsBr")},
		{ "PastelGray", new ColorInfo("CFCFC4", "PsX")},
		{ "PeachPuff", new ColorInfo("FFDAB9", "PP")},
		{ "PersianBlue", new ColorInfo("1C39BB", "PsB")},
		{ "Peru", new ColorInfo("CD853F", "Pr")},
		{ "Pink", new ColorInfo("FFC0CB", "Pn")},
		{ "PinkLace", new ColorInfo("FFDDF4", "PLc")},
		{ "Plum", new ColorInfo("DDA0DD", "Pl")},
		{ "PowderBlue", new ColorInfo("B0E0E6", "PB")},
		{ "Purple", new ColorInfo("800080", "P")},
		{ "RaisinBlack", new ColorInfo("242124", "RBk")},
		{ "RaspberryRose", new ColorInfo("B3446C", "RR")},
		{ "Red", new ColorInfo("FF0000", "R")},
		{ "RoseEbony", new ColorInfo("674846", "RE")},
		{ "Rosewood", new ColorInfo("65000B", "Rw")},
		{ "RosyBrown", new ColorInfo("BC8F8F", "RBr")},
		{ "RoyalBlue", new ColorInfo("4169E1", "RB")},
		{ "RoyalPurple", new ColorInfo("7851A9", "RP")},
		{ "RussianViolet", new ColorInfo("32174D", "RV")},
		{ "SaddleBrown", new ColorInfo("8B4513", "SdB")},
		{ "Salmon", new ColorInfo("FA8072", "Sm")},
		{ "SandyBrown", new ColorInfo("F4A460", "SBr")},
		{ "Sapphire", new ColorInfo("0F52BA", "Sp")},
		{ "SeaGreen", new ColorInfo("2E8B57", "SeG")},
		{ "Seashell", new ColorInfo("FFF5EE", "SS")},
		{ "Shadow", new ColorInfo("8A795D", "Sh")},
		{ "Sienna", new ColorInfo("A0522D", "Sn")},
		{ "Silver", new ColorInfo("C0C0C0", "S")},
		{ "SkyBlue", new ColorInfo("87CEEB", "KB")},
		{ "SlateBlue", new ColorInfo("6A5ACD", "SlB")},
		{ "SlateGray", new ColorInfo("708090", "SX")},
		{ "Snow", new ColorInfo("FFFAFA", "Sw")},
		{ "SpanishBistre", new ColorInfo("807532", "SBt")},
		{ "SpringGreen", new ColorInfo("00FF7F", "SG")},
		{ "SteelBlue", new ColorInfo("4682B4", "SB")},
		{ "Tan", new ColorInfo("D2B48C", "Tn")},
		{ "TeaGreen", new ColorInfo("D0F0C0", "TG")},
		{ "Teal", new ColorInfo("008080", "Tl")},
		{ "Thistle", new ColorInfo("D8BFD8", "Th")},
		{ "Tomato", new ColorInfo("FF6347", "Tt")},
		{ "Turquoise", new ColorInfo("40E0D0", "T")},
		{ "TwilightLavender", new ColorInfo("8A496B", "TwL")},
		{ "UCLABlue", new ColorInfo("536895", "UB")},
		{ "Umber", new ColorInfo("635147", "U")},
		{ "Violet", new ColorInfo("EE82EE", "V")},
		{ "Wheat", new ColorInfo("F5DEB3", "Wt")},
		{ "White", new ColorInfo("FFFFFF", "W")},
		{ "WhiteSmoke", new ColorInfo("F5F5F5", "WS")},
		{ "WildBlueYonder", new ColorInfo("A2ADD0", "WBY")},
		{ "WildStrawberry", new ColorInfo("FF43A4", "WSb")},
		{ "Wine", new ColorInfo("722F37", "Wn")},
		{ "WintergreenDream", new ColorInfo("56887D", "WGD")},
		{ "YaleBlue", new ColorInfo("0F4D92", "YB")},
		{ "YankeesBlue", new ColorInfo("1C2841", "YkB")},
		{ "Yellow", new ColorInfo("FFFF00", "Y")},
		{ "YellowGreen", new ColorInfo("9ACD32", "YG")}
    };

	/// <summary>
	/// Returns the short code for a full name, e.g. "DarkRed" gives "DR". A name not in colorTable
	/// comes back unchanged instead of failing.
	/// </summary>
	public static string GetColorNameAbridged(string unabridged)
	{
		ColorInfo contents;

		if (!colorTable.TryGetValue(unabridged, out contents)) {
			return unabridged;
		}

		return contents.abridged;
	}

	/// <summary>
	/// Takes the text after the last underscore, so "bazar_C101_SameColor_Red" gives "Red", or "R"
	/// when abridged is true. With no underscore, LastIndexOf returns -1 and Substring(0) keeps the
	/// whole name; null or empty input returns an empty string before any lookup.
	/// </summary>
	public static string GetColorNameFromPaletteName(string paletteName, bool abridged = false)
	{
		if (string.IsNullOrEmpty(paletteName)) {
			return string.Empty;
		}
		var i = paletteName.LastIndexOf("_");
		var unabridged = paletteName.Substring(i + 1);
		return abridged ? GetColorNameAbridged(unabridged) : unabridged;
	}

	/// <summary>
	/// Appends "FF" as an opaque alpha byte to form an eight-digit RRGGBBAA value, e.g. "FF6347"
	/// becomes 0xFF6347FF, and passes it to NGUIMath.HexToColor. Names missing from colorTable
	/// yield Color.white, while a null name throws from the dictionary lookup.
	/// </summary>
	public static Color GetColorFromName(string name)
	{
		ColorInfo contents;

		if (!colorTable.TryGetValue(name, out contents)) {
			return Color.white;
		}

		var hexa = contents.hex + "FF";
		uint value = Convert.ToUInt32(hexa, 16);
		return NGUIMath.HexToColor(value);
	}

	/// <summary>
	/// Only the last underscore segment of the palette name picks the colour, so any prefix is
	/// ignored and an unknown trailing segment or an empty name gives white.
	/// </summary>
	public static Color GetColorFromPaletteName(string paletteName)
	{
		// 레거시 지원용: 종전의 {bazar_C101_SameColor_LightPurple} -> LightPurple 이런 식으로 처리 되던 것을, 색이 여러 개 나오는 경우 복잡해서 바꿈
		return GetColorFromName(GetColorNameFromPaletteName(paletteName));
	}

	#region Color Clustering

	/// <summary>
	/// CIELAB colour relative to XYZ.WhiteReference. L is lightness (0 for black, about 100 for
	/// white), and A and B are both about 0 for greys.
	/// </summary>
	public struct Lab
	{
		public double L;
		public double A;
		public double B;

		/// <summary>
		/// Divides each XYZ component by the matching white-reference component, passes the ratio
		/// through PivotXyz, and applies the CIELAB formulas. Math.Max stops L from going negative.
		/// </summary>
		public Lab(Color32 color)
		{
			var xyz = new XYZ();
			xyz.Initialize(color);
			var xyzr = XYZ.WhiteReference;

			var x = PivotXyz(xyz.X/xyzr.X);
			var y = PivotXyz(xyz.Y/xyzr.Y);
			var z = PivotXyz(xyz.Z/xyzr.Z);

			L = Math.Max(0, 116*y - 16);
			A = 500*(x - y);
			B = 200*(y - z);
		}

		/// <summary>
		/// Above Epsilon this takes the cube root; below it, it uses the linear segment (Kappa*n +
		/// 16)/116. For n = 0 that gives 16/116, so black ends up with L = 0 and A = B = 0.
		/// </summary>
		private static double PivotXyz(double n)
		{
			return n > XYZ.Epsilon ? CubicRoot(n) : (XYZ.Kappa*n + 16)/116;
		}

		private static double CubicRoot(double n)
		{
			return Math.Pow(n, 1.0/3.0);
		}

		/// <summary>
		/// All three components are zero, which is also the Lab of pure black.
		/// </summary>
		public static readonly Lab Empty = new Lab();
	}

	/// <summary>
	/// CIE XYZ on a 0-100 scale, filled from an sRGB Color32 by Initialize instead of a
	/// constructor.
	/// </summary>
	public struct XYZ
	{
		static XYZ()
		{
			// D65 reference white. White's XYZ of about (95.05, 100, 108.9) divides to ratios near
			// 1, so white's L is near 100.
			WhiteReference = new XYZ {X = 95.047, Y = 100.000, Z = 108.883};
		}

		internal const double Epsilon = 0.008856; //Intent is 216f/24389f
		internal const double Kappa = 903.3; //Intent is 24389f/27f

		public double X;
		public double Y;
		public double Z;

		/// <summary>
		/// Linearises each 8-bit channel with PivotRgb and then applies the sRGB-to-XYZ matrix. For
		/// white, all three linear channels are 100 and the Y row sums to 1, so Y is 100.
		/// </summary>
		public void Initialize(Color32 color)
		{
			var r = PivotRgb(color.r/255.0);
			var g = PivotRgb(color.g/255.0);
			var b = PivotRgb(color.b/255.0);

			X = r*0.4124 + g*0.3576 + b*0.1805;
			Y = r*0.2126 + g*0.7152 + b*0.0722;
			Z = r*0.0193 + g*0.1192 + b*0.9505;
		}

		internal static XYZ WhiteReference { get; private set; }

		internal static double CubicRoot(double n)
		{
			return Math.Pow(n, 1.0/3.0);
		}

		/// <summary>
		/// Inverse sRGB gamma: values above 0.04045 follow the 2.4 power curve and lower values the
		/// linear n/12.92 segment. The result is scaled by 100 to match the white reference.
		/// </summary>
		private static double PivotRgb(double n)
		{
			return (n > 0.04045 ? Math.Pow((n + 0.055)/1.055, 2.4) : n/12.92)*100.0;
		}
	}

	#endregion
}
