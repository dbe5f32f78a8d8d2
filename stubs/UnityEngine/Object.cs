// Stands in for the engine's UnityEngine.Object: the engine's null rules (a destroyed object equals
// null), names, Destroy (done at the end of the frame), DestroyImmediate, FindObjectOfType, and
// Instantiate, which copies a GameObject hierarchy as the engine clones a prefab.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

public class Object {
	static int lastId;
	[NonSerialized] internal int id = ++lastId;
	[NonSerialized] internal bool destroyed;
	string _name = "";

	public virtual string name { get { return _name; } set { _name = value; } }

	static bool Dead(Object o) { return (object)o == null || o.destroyed; }

	public static bool operator ==(Object a, Object b) {
		bool da = Dead(a), db = Dead(b);
		return da || db ? da && db : ReferenceEquals(a, b);
	}
	public static bool operator !=(Object a, Object b) { return !(a == b); }
	public static implicit operator bool(Object o) { return !Dead(o); }
	public override bool Equals(object o) { return (o == null || o is Object) && this == (Object)o; }
	public override int GetHashCode() { return id; }
	public override string ToString() { return name + " (" + GetType().FullName + ")"; }

	public static void Destroy(Object obj, float t = 0f) {
		if (obj) EngineLoop.pending.Add((obj, EngineLoop.Now + t));
	}

	public static void DestroyImmediate(Object obj) {
		if (obj) EngineLoop.Kill(obj);
	}

	public static Object FindObjectOfType(Type type) {
		foreach (var c in EngineLoop.components)
			if (type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy) return c;
		return null;
	}
	public static T[] FindObjectsOfType<T>() where T : Object {
		return EngineLoop.components.OfType<T>().Where(c => (c as Component).gameObject.activeInHierarchy).ToArray();
	}

	public static Object Instantiate(Object original) { return Clone(original); }
	public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original); }

	// A copy of a non-scene object (a mesh, a material): its arrays and collections are its own.
	internal static T Copy<T>(T o, string suffix) where T : Object {
		var c = (T)o.MemberwiseClone();
		c.id = ++lastId;
		c.destroyed = false;
		c._name = o.name + suffix;
		for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				object v = f.GetValue(c);
				if (v is Array a) f.SetValue(c, a.Clone());
				else if (v != null && v.GetType().IsGenericType && v.GetType().Namespace == "System.Collections.Generic")
					f.SetValue(c, Activator.CreateInstance(v.GetType(), v));
			}
		return c;
	}

	static Object Clone(Object original) {
		GameObject root = original is Component k ? k.gameObject : original as GameObject;
		if ((object)root == null) return Copy(original, "(Clone)");
		// Every object and component is made first, so references inside the hierarchy can be
		// pointed at their copies; then the serialized fields are copied; then the copy wakes.
		var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
		GameObject clone = CloneTree(root, null, map);
		foreach (var pair in map)
			if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
		clone.transform.position = root.transform.position;
		clone.transform.rotation = root.transform.rotation;
		clone.name = root.name + "(Clone)";
		EngineLoop.RefreshTree(clone);
		return original is Component ? map[original] : clone;
	}

	static GameObject CloneTree(GameObject g, Transform parent, Dictionary<Object, Object> map) {
		var c = new GameObject(g.name) { layer = g.layer, tag = g.tag };
		c.active = g.active;
		map[g] = c;
		map[g.transform] = c.transform;
		c.transform.Attach(parent);
		c.transform.localPosition = g.transform.localPosition;
		c.transform.localRotation = g.transform.localRotation;
		c.transform.localScale = g.transform.localScale;
		foreach (var k in g.components)
			if (!(k is Transform)) map[k] = EngineLoop.Create(c, k.GetType());
		foreach (var child in g.transform.children)
			CloneTree(child.gameObject, c.transform, map);
		return c;
	}

	// The engine's serialization rules: in the engine's own classes every field not marked
	// [NonSerialized]; in scripts public or [SerializeField] fields of types it can serialize.
	// The other fields keep what the copy's constructor gave them.
	static void CopyFields(object src, object dst, Dictionary<Object, Object> map) {
		for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (Serialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map));
	}

	static bool Engine(Type t) { return t.Assembly == typeof(Object).Assembly && t.Namespace == "UnityEngine"; }

	static bool Serialized(FieldInfo f) {
		return !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (Engine(f.DeclaringType)
			|| (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType));
	}

	// A script the engine makes has no null in its serialized strings, arrays, lists and
	// serializable classes (they are empty), as if loaded from a scene.
	internal static void Fill(object o, int depth = 0) {
		for (Type t = o.GetType(); t != typeof(object) && !Engine(t); t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				Type ft = f.FieldType;
				if (!Serialized(f) || f.GetValue(o) != null || typeof(Object).IsAssignableFrom(ft) || ft.IsValueType) continue;
				if (ft == typeof(string)) f.SetValue(o, "");
				else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
				else if (depth < 10 && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) {
					object v = Activator.CreateInstance(ft, true);
					if (!(v is IList)) Fill(v, depth + 1);
					f.SetValue(o, v);
				}
			}
	}

	static bool Serializable(Type t) {
		if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
		if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
		if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
		if (t.Namespace == "UnityEngine") return t.IsValueType;
		return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t)
			&& !(t.Namespace ?? "").StartsWith("System");
	}

	static object CopyValue(object v, Dictionary<Object, Object> map) {
		if (v == null || v is string) return v;
		if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
		if (v is Array a) {
			var b = (Array)a.Clone();
			for (int i = 0; i < b.Length; i++) b.SetValue(CopyValue(a.GetValue(i), map), i);
			return b;
		}
		Type t = v.GetType();
		if (v is IList l && t.IsGenericType) {
			var n = (IList)Activator.CreateInstance(t);
			foreach (var e in l) n.Add(CopyValue(e, map));
			return n;
		}
		if (t.IsPrimitive || t.IsEnum || !Serializable(t) || t.Namespace == "UnityEngine") return v;
		// A serializable class or struct of the game's own is copied by value, field by field.
		object c = t.IsValueType ? v : Activator.CreateInstance(t, true);
		CopyFields(v, c, map);
		return c;
	}
}

}
