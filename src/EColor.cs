using System.Globalization;
using UnityEngine;

/// <summary>
/// Color helpers.
/// </summary>
public static class EColor {
	/// <summary>
	/// "r,g,b,a" with at most six decimals and no trailing zeros.
	/// </summary>
	public static string ToMinString(this Color color) {
		return string.Format(CultureInfo.InvariantCulture, "{0:0.######},{1:0.######},{2:0.######},{3:0.######}", color.r, color.g, color.b, color.a);
	}
}
