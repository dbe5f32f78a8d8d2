// Stands in for LeanTween (the tweening library): move, moveLocal, scale, rotate, alpha and value
// tweens over game time, advanced once a frame (UnityEngine.EngineLoop.Ticked), with the eases the
// game names. Of the optional arguments only "ease" is read ("orientToPath" bends path tweens only,
// and the game makes none). As in the library, a tween takes its start value on its first frame.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType {
	linear, easeOutQuad, easeInOutQuad, easeInCubic, easeInOutCubic, easeInQuart, easeInOutQuint,
	easeInSine, easeInOutSine, easeOutExpo, easeInOutExpo
}

public static class LeanTween {
	class Tween {
		public GameObject target;
		public int id;
		public float time, passed;
		public LeanTweenType ease;
		public Func<Action<float>> begin;
		public Action<float> set;
	}

	static readonly List<Tween> tweens = new List<Tween>();
	static int lastId;

	public static int move(GameObject gameObject, Vector3 to, float time, Hashtable optional = null) {
		Transform t = gameObject.transform;
		return Add(gameObject, time, optional, () => { Vector3 from = t.position; return v => t.position = Vector3.Lerp(from, to, v); });
	}

	public static int moveLocal(GameObject gameObject, Vector3 to, float time, Hashtable optional = null) {
		Transform t = gameObject.transform;
		return Add(gameObject, time, optional, () => { Vector3 from = t.localPosition; return v => t.localPosition = Vector3.Lerp(from, to, v); });
	}

	public static int scale(GameObject gameObject, Vector3 to, float time, Hashtable optional = null) {
		Transform t = gameObject.transform;
		return Add(gameObject, time, optional, () => { Vector3 from = t.localScale; return v => t.localScale = Vector3.Lerp(from, to, v); });
	}

	/// <summary>Turns the euler angles from the current ones to `to`.</summary>
	public static int rotate(GameObject gameObject, Vector3 to, float time, Hashtable optional = null) {
		Transform t = gameObject.transform;
		return Add(gameObject, time, optional, () => { Vector3 from = t.eulerAngles; return v => t.eulerAngles = Vector3.Lerp(from, to, v); });
	}

	/// <summary>Fades the alpha of the colour of every material of the object's renderer.</summary>
	public static int alpha(GameObject gameObject, float to, float time, Hashtable optional = null) {
		return Add(gameObject, time, optional, () => {
			Material[] materials = gameObject.renderer.materials;
			float[] from = Array.ConvertAll(materials, m => m.color.a);
			return v => {
				for (int i = 0; i < materials.Length; i++) {
					Color c = materials[i].color;
					c.a = Mathf.Lerp(from[i], to, v);
					materials[i].color = c;
				}
			};
		});
	}

	public static int value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time, Hashtable optional = null) {
		return Add(gameObject, time, optional, () => v => callOnUpdate(Mathf.Lerp(from, to, v)));
	}

	public static void cancel(GameObject gameObject) {
		tweens.RemoveAll(t => t.target == gameObject);
	}

	public static void cancel(GameObject gameObject, int id) {
		tweens.RemoveAll(t => t.target == gameObject && t.id == id);
	}

	public static float easeOutCirc(float start, float end, float val) {
		val--;
		return (end - start) * MathF.Sqrt(1f - val * val) + start;
	}

	static int Add(GameObject target, float time, Hashtable optional, Func<Action<float>> begin) {
		var tween = new Tween { target = target, id = ++lastId, time = time, begin = begin };
		if (optional != null && optional.Contains("ease")) {
			tween.ease = (LeanTweenType)optional["ease"];
		}
		tweens.Add(tween);
		// Subscribed anew each time, so a frame loop that was reset still drives the tweens.
		EngineLoop.Ticked -= Update;
		EngineLoop.Ticked += Update;
		return tween.id;
	}

	static void Update() {
		foreach (Tween t in tweens.ToArray()) {
			if (t.target == null) {
				tweens.Remove(t);
				continue;
			}
			if (t.set == null) {
				t.set = t.begin();
			}
			t.passed += Time.deltaTime;
			float f = t.time > 0f ? Math.Min(t.passed / t.time, 1f) : 1f;
			t.set(Ease(t.ease, f));
			if (f >= 1f) {
				tweens.Remove(t);
			}
		}
	}

	static float Ease(LeanTweenType ease, float t) {
		switch (ease) {
			case LeanTweenType.easeOutQuad: return 1f - (1f - t) * (1f - t);
			case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
			case LeanTweenType.easeInCubic: return t * t * t;
			case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * MathF.Pow(1f - t, 3f);
			case LeanTweenType.easeInQuart: return t * t * t * t;
			case LeanTweenType.easeInOutQuint: return t < 0.5f ? 16f * MathF.Pow(t, 5f) : 1f - 16f * MathF.Pow(1f - t, 5f);
			case LeanTweenType.easeInSine: return 1f - MathF.Cos(t * MathF.PI / 2f);
			case LeanTweenType.easeInOutSine: return (1f - MathF.Cos(t * MathF.PI)) / 2f;
			case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
			case LeanTweenType.easeInOutExpo:
				if (t <= 0f || t >= 1f) return t;
				return t < 0.5f ? MathF.Pow(2f, 20f * t - 10f) / 2f : (2f - MathF.Pow(2f, 10f - 20f * t)) / 2f;
			default: return t;
		}
	}
}
