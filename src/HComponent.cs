using UnityEngine;

/// <summary>
/// Helpers for components.
/// </summary>
public static class HComponent {
	/// <summary>
	/// A new object holding a new T, named name, or after T when no name is given.
	/// </summary>
	public static T Create<T>(string name = null) where T : Component {
		return new GameObject(name ?? typeof(T).Name).AddComponent<T>();
	}
}
