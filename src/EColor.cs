using System.Globalization;
using UnityEngine;

/// <summary>
/// Color helpers.
/// </summary>
public static class EColor {
	/// <summary>
	/// "r,g,b,a" with at most three decimals (finer than a colour channel's 1/255 step) and no
	/// trailing zeros, so the drift of a fade back to the same colour does not show.
	/// </summary>
	public static string ToMinString(this Color color) {
		return string.Format(CultureInfo.InvariantCulture, "{0:0.###},{1:0.###},{2:0.###},{3:0.###}", color.r, color.g, color.b, color.a);
	}
}
