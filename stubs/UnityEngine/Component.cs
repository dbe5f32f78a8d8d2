// Stands in for the engine's Component, Behaviour and MonoBehaviour: the parts a GameObject holds,
// their shortcuts to the object's other parts, and scripts with coroutines. The frame loop
// (EngineLoop.cs) calls the scripts' messages by name.
using System;
using System.Collections;

namespace UnityEngine {

public class Component : Object {
	[NonSerialized] GameObject go = EngineLoop.owner;

	public GameObject gameObject { get { return go; } }
	public Transform transform { get { return go.transform; } }
	public override string name { get { return go.name; } set { go.name = value; } }
	public string tag { get { return go.tag; } set { go.tag = value; } }

	public T GetComponent<T>() { return go.GetComponent<T>(); }
	public T[] GetComponents<T>() { return go.GetComponents<T>(); }
	public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
	public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }

	public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
	public Collider collider { get { return GetComponent<Collider>(); } }
	public Renderer renderer { get { return GetComponent<Renderer>(); } }
	public Camera camera { get { return GetComponent<Camera>(); } }

	public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
		go.SendMessage(methodName, value, options);
	}
}

public class Behaviour : Component {
	bool _enabled = true;

	// Enabling a script calls its OnEnable, disabling its OnDisable (when its object is active).
	public bool enabled {
		get { return _enabled; }
		set {
			if (_enabled == value) return;
			_enabled = value;
			if (this is MonoBehaviour b) EngineLoop.Refresh(b);
		}
	}
}

public class MonoBehaviour : Behaviour {
	// Awake has run; Start has run; OnEnable has run and OnDisable not since.
	[NonSerialized] internal bool awoken, started, live;

	public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine); }
}

}
