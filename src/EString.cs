using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Reads the comma-separated numbers that ToMinString writes: "x,y,z" for a Vector3, "x,y,z,w"
/// for a Quaternion and "r,g,b,a" for a Color. Brackets and spaces around them are allowed.
/// </summary>
public static class EString {
	public static Vector3 GetVector3(this string value) {
		float[] n = GetNumbers(value);
		return new Vector3(n[0], n[1], n[2]);
	}

	public static Quaternion GetQuaternion(this string value) {
		float[] n = GetNumbers(value);
		return new Quaternion(n[0], n[1], n[2], n[3]);
	}

	public static Color GetColor(this string value) {
		float[] n = GetNumbers(value);
		return new Color(n[0], n[1], n[2], n[3]);
	}

	static float[] GetNumbers(string value) {
		return Array.ConvertAll(value.Trim('(', ')', ' ').Split(','), s => float.Parse(s, CultureInfo.InvariantCulture));
	}
}
