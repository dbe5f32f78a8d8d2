using UnityEngine;

/// <summary>
/// Pairs a tile with its sibling. While the leading tile is selected, the layers focus on the
/// sibling, and the leading tile keeps its own material when its layer turns transparent.
/// </summary>
public class Relationship : MonoBehaviour {
	public bool isLeading;
	public Relationship sibling;

	/// <summary>
	/// Only a tile that has a sibling to lead can be leading.
	/// </summary>
	public bool IsLeading {
		get {
			return isLeading && sibling != null;
		}
	}

	public Tile tile {
		get {
			return GetComponent<Tile>();
		}
	}
}
