// Stands in for HSBColor (the hue/saturation/brightness colour script): conversion to and from the
// engine's RGB Color and a component-wise Lerp. All values are 0..1.
using System;
using UnityEngine;

public struct HSBColor {
	public float h, s, b, a;

	public HSBColor(float h, float s, float b, float a) {
		this.h = h;
		this.s = s;
		this.b = b;
		this.a = a;
	}

	public static HSBColor FromColor(Color color) {
		float max = Math.Max(color.r, Math.Max(color.g, color.b));
		float min = Math.Min(color.r, Math.Min(color.g, color.b));
		float d = max - min;
		float h = 0f;
		if (d > 0f) {
			if (max == color.r) h = (color.g - color.b) / d;
			else if (max == color.g) h = 2f + (color.b - color.r) / d;
			else h = 4f + (color.r - color.g) / d;
			h /= 6f;
			if (h < 0f) h += 1f;
		}
		return new HSBColor(h, max > 0f ? d / max : 0f, max, color.a);
	}

	public static Color ToColor(HSBColor hsb) {
		float s = Math.Clamp(hsb.s, 0f, 1f), v = Math.Clamp(hsb.b, 0f, 1f);
		float h = (hsb.h - MathF.Floor(hsb.h)) * 6f;
		int i = (int)h % 6;
		float f = h - (int)h;
		float p = v * (1f - s), q = v * (1f - s * f), t = v * (1f - s * (1f - f));
		switch (i) {
			case 0: return new Color(v, t, p, hsb.a);
			case 1: return new Color(q, v, p, hsb.a);
			case 2: return new Color(p, v, t, hsb.a);
			case 3: return new Color(p, q, v, hsb.a);
			case 4: return new Color(t, p, v, hsb.a);
			default: return new Color(v, p, q, hsb.a);
		}
	}

	/// <summary>
	/// Every component, hue included, is interpolated in a straight line with t unclamped. The
	/// library's Lerp clamps t, turns hue the short way round the circle, and keeps the other end's
	/// hue for a grey or black end.
	/// </summary>
	public static HSBColor Lerp(HSBColor a, HSBColor b, float t) {
		return new HSBColor(a.h + (b.h - a.h) * t, a.s + (b.s - a.s) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
	}
}
