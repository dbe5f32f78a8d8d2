// Stands in for the engine's GameObject: a named holder of components with a transform, active
// state, layer and tag, and SendMessage calling methods by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

/// <summary>
/// Imitates a scene object that holds components, creating its transform first and adding any
/// requested types. Its active flag and parent chain decide what child searches and SendMessage
/// reach. An added MonoBehaviour is handed to the frame loop's refresh.
/// </summary>
public sealed class GameObject : Object {
	internal readonly List<Component> components = new List<Component>();
	internal bool active = true;
	public int layer;
	/// <summary>
	/// A tag here is a plain string that takes any value, unlike Unity, which throws when a tag not
	/// defined in the project's tag list is set.
	/// </summary>
	public string tag = "Untagged";
	public Transform transform { get; private set; }
	public GameObject gameObject { get { return this; } }

	public GameObject() : this("New Game Object") { }
	public GameObject(string name, params Type[] types) {
		this.name = name;
		EngineLoop.objects.Add(this);
		transform = (Transform)EngineLoop.Create(this, typeof(Transform));
		foreach (var t in types) AddComponent(t);
	}

	public bool activeSelf { get { return active; } }
	public bool activeInHierarchy {
		get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
	}

	public void SetActive(bool value) {
		if (active == value) return;
		active = value;
		EngineLoop.RefreshTree(this);
	}

	public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
	public Component AddComponent(Type type) {
		foreach (Attribute r in type.GetCustomAttributes(typeof(RequireComponent), true))
			foreach (Type need in Required(r))
				if (!need.IsAbstract && GetComponent(need) == null) AddComponent(need);
		var c = EngineLoop.Create(this, type);
		if (c is MonoBehaviour b) EngineLoop.Refresh(b);
		return c;
	}

	static IEnumerable<Type> Required(Attribute r) {
		foreach (var f in r.GetType().GetFields())
			if (f.FieldType == typeof(Type) && f.GetValue(r) is Type t) yield return t;
		foreach (var p in r.GetType().GetProperties())
			if (p.PropertyType == typeof(Type) && p.GetValue(r) is Type t) yield return t;
	}

	public T GetComponent<T>() {
		foreach (var c in components) if (c is T x) return x;
		return default(T);
	}
	public Component GetComponent(Type type) {
		foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
		return null;
	}
	public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
	public T GetComponentInChildren<T>(bool includeInactive = false) { return Tree(includeInactive).OfType<T>().FirstOrDefault(); }
	public Component GetComponentInChildren(Type type) { return Tree(false).FirstOrDefault(type.IsInstanceOfType); }
	public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Tree(includeInactive).OfType<T>().ToArray(); }

	// Components of this object and its children, depth first; inactive objects are skipped
	// unless asked for.
	IEnumerable<Component> Tree(bool includeInactive, bool top = true) {
		if (top && !includeInactive && !activeInHierarchy) yield break;
		foreach (var c in components.ToArray()) yield return c;
		foreach (var child in transform.children.ToArray())
			if (includeInactive || child.gameObject.active)
				foreach (var c in child.gameObject.Tree(includeInactive, false)) yield return c;
	}

	public Renderer renderer { get { return GetComponent<Renderer>(); } }

	public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
		bool received = false;
		if (activeInHierarchy)
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour b && !b.destroyed && EngineLoop.Call(b, methodName, value)) received = true;
		if (!received && options == SendMessageOptions.RequireReceiver)
			Debug.LogError("SendMessage " + methodName + " has no receiver!");
	}
}

}
