using System.Globalization;
using UnityEngine;

/// <summary>
/// Quaternion helpers.
/// </summary>
public static class EQuaternion {
	/// <summary>
	/// "x,y,z,w" with at most six decimals and no trailing zeros.
	/// </summary>
	public static string ToMinString(this Quaternion rotation) {
		return string.Format(CultureInfo.InvariantCulture, "{0:0.######},{1:0.######},{2:0.######},{3:0.######}", rotation.x, rotation.y, rotation.z, rotation.w);
	}
}
