using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TouchScript.Gestures;

/// <summary>
/// A magnet tile: owns the mergers on its sides and the union it has joined. Each physics step it
/// hands its mergers' touches on to them; a double press breaks its joins that are free for
/// breaking.
/// </summary>
public class Magnetic : BaseTileMechanics {
	/// <summary>
	/// Read from the level data's magnetic_introduction option; the editor saves it back.
	/// </summary>
	public bool isIntroducing;
	public List<Merger> mergers = new List<Merger>();

	MagneticUnion union;
	float doubleClickStart = -1.0f;

	#region Union
	/// <summary>
	/// A member is a kinematic child of its union, which carries it. Leaving puts the tile back
	/// beside the union, at rest; an emptied union is destroyed.
	/// </summary>
	public MagneticUnion Union {
		get {
			return union;
		}
		set {
			if (union == value) return;

			if (union) {
				union.magnetics.Remove(this);
				transform.parent = union.transform.parent;
				// A union of one is no union: its last tile leaves too.
				if (union.magnetics.Count == 1) {
					union.magnetics[0].Union = null;
				}
				else if (union.magnetics.Count == 0) {
					Destroy(union.gameObject);
				}
			}
			union = value;
			if (union) {
				union.magnetics.Add(this);
				transform.parent = union.transform;
			}

			Rigidbody body = GetTile().rigidbody;
			body.isKinematic = union || isDummy || GetTile().dragable.isUnmovable;
			if (!body.isKinematic) {
				body.velocity = Vector3.zero;
			}
		}
	}

	/// <summary>
	/// Waits until the broken mergers have let go (0.5 s, or joined again when both sides were
	/// blocked), then rebuilds the old union's tiles into unions by the joins that are left.
	/// </summary>
	IEnumerator RegroupCo(MagneticUnion oldUnion) {
		yield return new WaitForSeconds(0.6f);
		if (!oldUnion) yield break;

		var members = new List<Magnetic>(oldUnion.magnetics);
		foreach (var magnetic in members) {
			magnetic.Union = null;
		}
		foreach (var magnetic in members) {
			magnetic.JoinNeighbors();
		}
	}

	void JoinNeighbors() {
		foreach (var merger in mergers.FindAll(m => m.IsBusy && m.part)) {
			foreach (var neighbor in merger.GetNeighbors()) {
				Join(neighbor);
			}
		}
	}

	/// <summary>
	/// The union rules mergers use: two unions merge, one union is shared, none makes a new one.
	/// </summary>
	void Join(Magnetic other) {
		if (other == this || (union && union == other.union)) return;

		if (!union && !other.union) {
			var newUnion = MagneticUnion.Create();
			newUnion.transform.position = GetTile().transform.position;
			newUnion.transform.parent = transform.parent;
			Union = newUnion;
		}
		if (!union) {
			Union = other.union;
		}
		else if (!other.union) {
			other.Union = union;
		}
		else {
			union.Merge(other.union);
		}
	}
	#endregion Union

	#region TilePart
	void FixedUpdate() {
		if (!isInstalled || isDummy) return;

		foreach (var merger in mergers) {
			merger.UpdateTriggerInfo();
		}
	}
	#endregion TilePart

	#region Touch
	void OnEnable() {
		if (GetComponent<PressGesture>() == null) {
			gameObject.AddComponent<PressGesture>();
		}
		GetComponent<PressGesture>().Pressed += OnPressHandler;
	}

	void OnDisable() {
		if (GetComponent<PressGesture>() != null) {
			GetComponent<PressGesture>().Pressed -= OnPressHandler;
		}
	}

	void OnPressHandler(object sender, EventArgs e) {
		// Two presses less than 0.3 s apart make a double press, as on springs and triangles.
		if (Time.time - doubleClickStart < 0.3f) {
			OnDoublePressHandler();
			doubleClickStart = -1.0f;
		}
		else {
			doubleClickStart = Time.time;
		}
	}

	/// <summary>
	/// A tile whose every join breaks leaves its union at once, so the break can push it away.
	/// </summary>
	void OnDoublePressHandler() {
		if (!isInstalled || isDummy) return;

		var breaking = mergers.FindAll(m => m.IsBusy && m.part && m.IsFreeForBreaking());
		if (breaking.Count == 0) return;

		var broken = breaking.Concat(breaking.Select(m => m.part)).ToList();
		var oldUnion = union;
		foreach (var magnetic in broken.Select(m => m.magnetic).Distinct().ToList()) {
			if (magnetic.mergers.TrueForAll(m => !(m.IsBusy && m.part) || broken.Contains(m))) {
				magnetic.Union = null;
			}
		}
		foreach (var merger in breaking) {
			merger.Break();
		}
		StartCoroutine(RegroupCo(oldUnion));
	}
	#endregion Touch

	#region IMechanics
	public override void Initialize() {
		if (isInitialized) return;
		isInitialized = true;
		mergers = GetComponentsInChildren<Merger>().ToList();
	}

	/// <summary>
	/// The tile's body turns dynamic when it stops being a dummy; a member stays carried. Leaving
	/// dummy mode installs it again after a despawn, as springs do.
	/// </summary>
	public override bool isDummy {
		get {
			return base.isDummy;
		}
		set {
			if (!value && !isInstalled) {
				Install();
			}
			base.isDummy = value;
			if (union) {
				GetTile().rigidbody.isKinematic = true;
			}
		}
	}

	public override void Install() {
		Initialize();
		isInstalled = true;
	}

	/// <summary>
	/// Leaves the union and frees the mergers, so a reset or respawned tile starts unjoined.
	/// </summary>
	public override void Uninstall() {
		isInstalled = false;
		Union = null;
		foreach (var merger in mergers) {
			merger.part = null;
			merger.IsBusy = false;
		}
	}
	#endregion IMechanics
}
