/*
 * Gathers stateless Unity color helpers. It provides ready-made Color32 constants and converts
 * between Color, Color32, hex strings and float arrays. It also compares colors with and without a
 * tolerance, generates random pastel colors, replaces alpha and sets colors on both TextMeshPro
 * text types. Hex strings from ColorToHex use an RRGGBBAA layout without '#', which HexToColor
 * reads back.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace EvviNex
{
	public static class ColorEx
	{
		#region Static Properties

		/// <summary>
		/// Each readonly field is built once when the class is first used, while the properties
		/// below convert Unity's float Color constants to Color32 on every get.
		/// </summary>
		public static readonly Color32 lightGreen = new Color32(142, 230, 127, 255);
		public static readonly Color32 orange = new Color32(255, 165, 0, 255);
		public static readonly Color32 purple = new Color32(128, 0, 128, 255);
		public static readonly Color32 logDefault = new Color32(255, 255, 255, 255);

		public static Color32 red
		{
			get
			{
				return Color.red;
			}
		}

		public static Color32 green
		{
			get
			{
				return Color.green;
			}
		}

		public static Color32 blue
		{
			get
			{
				return Color.blue;
			}
		}

		public static Color32 yellow
		{
			get
			{
				return Color.yellow;
			}
		}

		public static Color32 white
		{
			get
			{
				return Color.white;
			}
		}

		public static Color32 black
		{
			get
			{
				return Color.black;
			}
		}

		public static Color32 cyan
		{
			get
			{
				return Color.cyan;
			}
		}

		public static Color32 magenta
		{
			get
			{
				return Color.magenta;
			}
		}

		public static Color32 gray
		{
			get
			{
				return Color.gray;
			}
		}

		public static Color32 grey
		{
			get
			{
				return Color.grey;
			}
		}

		public static Color32 clear
		{
			get
			{
				return Color.clear;
			}
		}

		#endregion

		public static float[] ToFloatArray(this Color color)
		{
			return new float[] { color.r, color.g, color.b, color.a };
		}

		public static Color NewColor(string hexColor)
		{
			hexColor = hexColor.Replace("#", "");

			Color color = Color.black;

			// Every '#' was removed above, so exactly one is put back before Unity's parser reads
			// the string.
			ColorUtility.TryParseHtmlString("#" + hexColor, out color);

			return color;
		}

		public static string ColorToHex(Color32 color)
		{
			// Each byte becomes two uppercase hex digits in R, G, B, A order, e.g. (255, 165, 0,
			// 255) gives "FFA500FF".
			return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2") + color.a.ToString("X2");
		}

		// colors has to have hex values of RGB, RGBA, 8 length Hex values
		public static Color HexToColor(this string hex)
		{
			hex = hex.Replace("#", "");

			// Red, green and blue need at least six characters, so shorter input logs an error and
			// yields opaque black instead of throwing, though non-hex characters still make
			// byte.Parse throw.
			if (hex.Length < 6)
			{
				Debug.LogError("HexToColor string: " + hex + " is an Invalid Hex to Color string!!!");

				return Color.black;
			}

			var red = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
			var green = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
			var blue = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
			var alpha = (byte)255;

			// Six or seven characters leave alpha at 255, while eight or more read it from
			// characters 6 and 7, e.g. "#FF800080" gives (255, 128, 0, 128).
			if (hex.Length >= 8)
			{
				alpha = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
			}

			return new Color32(red, green, blue, alpha);
		}

		// colors has to have hex values of RGB, RGBA, 8 length Hex values
		// 0 will be Red, 1 will be green, 2 will be blue, 3 will be alpha
		public static float HexToFloat(string hex, int rgbaIndex)
		{
			hex = hex.Replace("#", "");

			// Reads the two characters at rgbaIndex * 2, e.g. "#FF8000" with index 1 reads "80",
			// giving 128 / 255 ≈ 0.502; an index past the string's end makes Substring throw.
			return byte.Parse(hex.Substring(rgbaIndex * 2, 2), System.Globalization.NumberStyles.HexNumber) / 255.0f;
		}

		public static Color NewColor(byte r, byte g, byte b, byte a = 255)
		{
			return new Color32(r, g, b, a);
		}

		public static Color BlendColors(float blendAmount, params Color[] colors)
		{
			var len = colors.Length;
			Color color = Color.clear;

			// Sums every color channel by channel, then divides by the count, so red and white
			// average to (1, 0.5, 0.5, 1).
			for (var i = 0; i < len; i++)
			{
				color += colors[i];
			}

			return color / len;
		}

		public static bool IsColorEqual(this Color color, Color otherColor)
		{
			var delta = 0.0001f;

			return (Mathf.Abs(color.r - otherColor.r) < delta &&
				Mathf.Abs(color.g - otherColor.g) < delta &&
				Mathf.Abs(color.b - otherColor.b) < delta &&
				Mathf.Abs(color.a - otherColor.a) < delta);
		}

		public static bool IsColor32Equal(this Color32 color, Color32 otherColor)
		{
			return (color.r == otherColor.r &&
				color.g == otherColor.g &&
				color.b == otherColor.b &&
				color.a == otherColor.a);
		}

		public static bool IsDefaultColor32(this Color32 color)
		{
			// A default Color32 is all zero, alpha included, so only fully transparent black
			// counts as default.
			return IsColor32Equal(color, new Color32());
		}

		public static void SetDefaultColorToWhite(ref Color32 color)
		{
			if (IsColor32Equal(color, new Color32()))
			{
				color = Color.white;
			}
		}

		public static Color RandomColor()
		{
			var color = new Color(Random.value, Random.value, Random.value);

			// Random.value lies in [0, 1] and the three-argument Color has alpha 1, so averaging
			// with white maps each channel into [0.5, 1], e.g. 0.2 becomes 0.6, giving light
			// tones.
			color = BlendColors(0.75f, color, Color.white);

			return color;
		}

		public static Color SetAlpha(this Color color, float alpha)
		{
			var newColor = color;

			newColor.a = alpha;

			color = newColor;

			return color;
		}

		public static Color32 SetAlpha(this Color32 color, float alpha)
		{
			// Works in float Color space, so alpha is given from 0 to 1, not 0 to 255, and becomes
			// a byte again when assigned back to the Color32.
			var newColor = (Color)color;

			newColor.a = alpha;

			color = newColor;

			return color;
		}

		public static void SetColor(this TextMeshProUGUI textMeshPro, Color color)
		{
			textMeshPro.color = color;
		}

		public static void SetColor(this TextMeshPro textMeshPro, Color color)
		{
			textMeshPro.color = color;
		}
	}
}
