// Stands in for the engine's player loop, Time and coroutines. The host (the start, a test) calls
// EngineLoop.Frame or Run to advance game time by fixed steps; nothing here sleeps in real time.
// One frame: fixed steps (FixedUpdate, rigidbodies, triggers), Start, Update, coroutines, Ticked
// (tweens and gestures), LateUpdate, OnGUI, end-of-frame coroutines, destroys, Input.EndFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

public static class Time {
	public static float time { get { return (float)EngineLoop.Now; } }
	public static float deltaTime { get { return EngineLoop.inFixed ? fixedDeltaTime : EngineLoop.FrameStep; } }
	public static float fixedDeltaTime { get; set; } = 0.02f;
}

public class YieldInstruction { }

public class WaitForSeconds : YieldInstruction {
	internal readonly float seconds;
	public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public class WaitForEndOfFrame : YieldInstruction { }

public sealed class Coroutine : YieldInstruction {
	internal enum Wait { Frame, Time, EndOfFrame, Child }
	internal MonoBehaviour owner;
	internal IEnumerator routine;
	internal Wait wait;
	internal double until;
	internal Coroutine child, parent;
	internal bool done, steppedAtEnd;
	internal int frame;
}

public static class EngineLoop {
	public const float FrameStep = 1f / 60f;
	const int MaxFixedSteps = 10;

	// Raised once a frame after the coroutines (tweens and gestures advance here).
	public static event Action Ticked;
	// Set by Application.Quit; Run stops when it is set.
	public static bool quitRequested;
	// What the scripts threw; the frame goes on, as in the engine, and each is logged as an error.
	public static readonly List<Exception> errors = new List<Exception>();

	internal static readonly List<GameObject> objects = new List<GameObject>();
	internal static readonly List<Component> components = new List<Component>();
	internal static readonly List<(Object obj, double at)> pending = new List<(Object, double)>();
	internal static readonly HashSet<long> ignoredPairs = new HashSet<long>();
	static readonly List<Coroutine> coroutines = new List<Coroutine>();
	static Dictionary<long, (Collider a, Collider b)> touching = new Dictionary<long, (Collider, Collider)>();
	static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();
	internal static GameObject owner;
	internal static bool inFixed;
	static bool atEnd;
	static int frame;
	static double now, fixedTime;

	internal static double Now { get { return inFixed ? fixedTime : now; } }

	public static void Frame() {
		frame++;
		now = frame / 60.0;
		for (int n = 0; fixedTime + Time.fixedDeltaTime <= now + 1e-9; n++) {
			if (n == MaxFixedSteps) { fixedTime = now; break; }
			fixedTime += Time.fixedDeltaTime;
			RunStarts();
			inFixed = true;
			try {
				Broadcast("FixedUpdate");
				foreach (var c in components.ToArray())
					if (c is Rigidbody r && !r.destroyed && !r.isKinematic && r.gameObject.activeInHierarchy) r.Step(Time.fixedDeltaTime);
				Triggers();
			} finally { inFixed = false; }
		}
		RunStarts();
		Broadcast("Update");
		Resume(false);
		try { Ticked?.Invoke(); } catch (Exception e) { Report(e); }
		Broadcast("LateUpdate");
		Broadcast("OnGUI");
		Resume(true);
		var due = pending.Where(p => p.at <= now + 1e-6).ToArray();
		pending.RemoveAll(p => p.at <= now + 1e-6);
		foreach (var p in due) Kill(p.obj);
		Input.EndFrame();
	}

	public static void Run(float seconds) {
		double end = now + seconds - 1e-6;
		while (now < end && !quitRequested) Frame();
	}

	// Every object is dropped (it then equals null) without its scripts being told, and time
	// starts again from 0.
	public static void Reset() {
		foreach (var c in components) c.destroyed = true;
		foreach (var g in objects) g.destroyed = true;
		components.Clear();
		objects.Clear();
		coroutines.Clear();
		pending.Clear();
		touching.Clear();
		ignoredPairs.Clear();
		errors.Clear();
		frame = 0;
		now = fixedTime = 0;
		Time.fixedDeltaTime = 0.02f;
		quitRequested = false;
	}

	public static void Quit() {
		quitRequested = true;
		foreach (var c in components.ToArray())
			if (c is MonoBehaviour b && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, "OnApplicationQuit");
	}

	internal static void Report(Exception e) {
		errors.Add(e);
		Debug.LogError(e);
	}

	// ---- objects and components ----

	internal static Component Create(GameObject g, Type type) {
		var before = owner;
		owner = g;
		Component c;
		try { c = (Component)Activator.CreateInstance(type, true); } finally { owner = before; }
		Object.Fill(c);
		g.components.Add(c);
		components.Add(c);
		return c;
	}

	// Brings a script's state in line with its object's activity and its enabled flag: Awake
	// the first time the object is active, then OnEnable or OnDisable; an inactive object's
	// coroutines stop.
	internal static void Refresh(MonoBehaviour b) {
		if (b.destroyed) return;
		if (!b.awoken && b.gameObject.activeInHierarchy) {
			b.awoken = true;
			Call(b, "Awake");
			if (b.destroyed) return;
		}
		bool active = b.gameObject.activeInHierarchy, live = active && b.enabled;
		if (live && !b.live) {
			b.live = true;
			Call(b, "OnEnable");
		} else if (!live && b.live) {
			b.live = false;
			Call(b, "OnDisable");
		}
		if (!active) StopAll(b);
	}

	internal static void RefreshTree(GameObject g) {
		foreach (var c in g.components.ToArray())
			if (c is MonoBehaviour b) Refresh(b);
		foreach (var t in g.transform.children.ToArray()) RefreshTree(t.gameObject);
	}

	internal static void Kill(Object o) {
		if (o.destroyed) return;
		if (o is GameObject g) {
			foreach (var c in g.components.ToArray())
				if (!(c is Transform)) Kill(c);
			foreach (var t in g.transform.children.ToArray()) Kill(t.gameObject);
			g.transform.Attach(null);
			components.Remove(g.transform);
			objects.Remove(g);
			g.transform.destroyed = g.destroyed = true;
		} else if (o is Component c) {
			if (c is Transform) return;
			if (c is MonoBehaviour b) {
				if (b.live) {
					b.live = false;
					Call(b, "OnDisable");
				}
				if (b.awoken) Call(b, "OnDestroy");
				StopAll(b);
			}
			c.gameObject.components.Remove(c);
			components.Remove(c);
			c.destroyed = true;
		} else o.destroyed = true;
	}

	// ---- messages ----

	static void RunStarts() {
		foreach (var c in components.ToArray())
			if (c is MonoBehaviour b && b.live && !b.started) {
				b.started = true;
				Call(b, "Start");
			}
	}

	static void Broadcast(string message) {
		foreach (var c in components.ToArray())
			if (c is MonoBehaviour b && b.live && b.started) Call(b, message);
	}

	// Calls a method by name (any access, declared on the class or a base class) with no
	// argument, or with the one given when the method takes it; false when the script has no
	// such method. A method that returns an IEnumerator runs as a coroutine.
	internal static bool Call(MonoBehaviour b, string name, object arg = null) {
		var key = (b.GetType(), name);
		if (!methods.TryGetValue(key, out var found)) {
			var list = new List<MethodInfo>();
			for (Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters));
			methods[key] = found = list.ToArray();
		}
		foreach (var m in found) {
			var ps = m.GetParameters();
			if (ps.Length == 1 && !ps[0].ParameterType.IsInstanceOfType(arg)) continue;
			try {
				if (m.Invoke(b, ps.Length == 0 ? null : new[] { arg }) is IEnumerator e) StartCoroutine(b, e);
			} catch (TargetInvocationException e) { Report(e.InnerException); }
			return true;
		}
		return false;
	}

	// ---- coroutines ----

	internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine) {
		if (b.destroyed || !b.gameObject.activeInHierarchy) {
			Debug.LogError("Coroutine couldn't be started because the game object '" + b.name + "' is inactive!");
			return null;
		}
		var c = new Coroutine { owner = b, routine = routine };
		coroutines.Add(c);
		Step(c);
		return c;
	}

	// Runs a coroutine to its next yield and notes what it waits for: null or any other value the
	// next frame, WaitForSeconds game time, WaitForEndOfFrame the end of this frame, a Coroutine
	// or an IEnumerator (started as a coroutine) its end.
	static void Step(Coroutine c) {
		c.frame = frame;
		c.steppedAtEnd = atEnd;
		bool more;
		try { more = c.routine.MoveNext(); } catch (Exception e) { Report(e); more = false; }
		if (c.done) return;
		if (!more) {
			c.done = true;
			coroutines.Remove(c);
			var p = c.parent;
			if (p != null && !p.done && p.wait == Coroutine.Wait.Child && p.child == c) Step(p);
			return;
		}
		object y = c.routine.Current;
		c.wait = Coroutine.Wait.Frame;
		if (y is WaitForSeconds w) {
			c.wait = Coroutine.Wait.Time;
			c.until = Now + w.seconds;
		} else if (y is WaitForEndOfFrame) c.wait = Coroutine.Wait.EndOfFrame;
		else if (y is IEnumerator e) y = StartCoroutine(c.owner, e);
		if (y is Coroutine k && !k.done) {
			c.wait = Coroutine.Wait.Child;
			c.child = k;
			k.parent = c;
		}
	}

	static void Resume(bool end) {
		atEnd = end;
		foreach (var c in coroutines.ToArray()) {
			if (c.done) continue;
			if (end ? c.wait == Coroutine.Wait.EndOfFrame && !(c.frame == frame && c.steppedAtEnd)
				: c.frame != frame && (c.wait == Coroutine.Wait.Frame || c.wait == Coroutine.Wait.Time && now >= c.until - 1e-6))
				Step(c);
		}
		atEnd = false;
	}

	internal static void Stop(Coroutine c) {
		if (c == null) return;
		c.done = true;
		coroutines.Remove(c);
	}

	internal static void StopAll(MonoBehaviour b) {
		foreach (var c in coroutines.ToArray())
			if (ReferenceEquals(c.owner, b)) Stop(c);
	}

	// ---- triggers ----

	internal static long PairKey(Object a, Object b) {
		return a.id < b.id ? ((long)a.id << 32) | (uint)b.id : ((long)b.id << 32) | (uint)a.id;
	}

	// Two enabled colliders on active objects, at least one a trigger and at least one moved by
	// a rigidbody (not the same one), touch while their world bounding boxes overlap. Their
	// scripts, and those of the rigidbody's object, get OnTriggerEnter, then OnTriggerStay each
	// step, then OnTriggerExit when they part. A collider that is switched off or destroyed
	// leaves without OnTriggerExit, as in the engine.
	static void Triggers() {
		var all = components.OfType<Collider>().Where(k => k.Live).ToArray();
		var bodies = all.Select(k => k.attachedRigidbody).ToArray();
		var boxes = all.Select(k => k.bounds).ToArray();
		var current = new Dictionary<long, (Collider, Collider)>();
		for (int i = 0; i < all.Length; i++) {
			if (!all[i].isTrigger) continue;
			for (int j = 0; j < all.Length; j++) {
				if (j == i || all[j].isTrigger && j < i) continue;
				if (ReferenceEquals(bodies[i], bodies[j]) || !Overlap(boxes[i], boxes[j])) continue;
				long key = PairKey(all[i], all[j]);
				if (!ignoredPairs.Contains(key)) current[key] = (all[i], all[j]);
			}
		}
		foreach (var pair in current)
			Touch(pair.Value.Item1, pair.Value.Item2, touching.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter");
		foreach (var pair in touching)
			if (!current.ContainsKey(pair.Key) && pair.Value.a.Live && pair.Value.b.Live) Touch(pair.Value.a, pair.Value.b, "OnTriggerExit");
		touching = current;
	}

	static bool Overlap(Bounds a, Bounds b) {
		const float e = 1e-4f;
		Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
		return amin.x < bmax.x - e && bmin.x < amax.x - e && amin.y < bmax.y - e && bmin.y < amax.y - e
			&& amin.z < bmax.z - e && bmin.z < amax.z - e;
	}

	static void Touch(Collider a, Collider b, string message) {
		Tell(a, b, message);
		Tell(b, a, message);
	}

	static void Tell(Collider self, Collider other, string message) {
		Notify(self.gameObject, message, other);
		var r = self.attachedRigidbody;
		if (r != null && r.gameObject != self.gameObject) Notify(r.gameObject, message, other);
	}

	static void Notify(GameObject g, string message, Collider other) {
		foreach (var c in g.components.ToArray())
			if (c is MonoBehaviour b && !b.destroyed) Call(b, message, other);
	}
}

}
