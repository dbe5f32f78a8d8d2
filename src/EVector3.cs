using System.Globalization;
using UnityEngine;

/// <summary>
/// Vector3 helpers.
/// </summary>
public static class EVector3 {
	/// <summary>
	/// "x,y,z" with at most six decimals and no trailing zeros, such as "1.5,0,-2".
	/// </summary>
	public static string ToMinString(this Vector3 vector) {
		return string.Format(CultureInfo.InvariantCulture, "{0:0.######},{1:0.######},{2:0.######}", vector.x, vector.y, vector.z);
	}

	/// <summary>
	/// The world direction along the vector's longest axis; None for a zero vector.
	/// </summary>
	public static World.Direction GetWorldDirection(Vector3 vector) {
		float x = Mathf.Abs(vector.x), y = Mathf.Abs(vector.y), z = Mathf.Abs(vector.z);
		if (x == 0f && y == 0f && z == 0f) {
			return World.Direction.None;
		}
		if (x >= y && x >= z) {
			return vector.x > 0f ? World.Direction.Right : World.Direction.Left;
		}
		if (z >= y) {
			return vector.z > 0f ? World.Direction.Front : World.Direction.Back;
		}
		return vector.y > 0f ? World.Direction.Up : World.Direction.Down;
	}
}
