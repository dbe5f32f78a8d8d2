using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A raw tile that joined magnetic tiles ride on as its children, so they move as one: while one
/// of them is dragged, the union's body follows that tile's drag target, within the movement
/// constraints of every member.
/// </summary>
[RequireComponent(typeof(Tile))]
public class MagneticUnion : MonoBehaviour {
	public List<Magnetic> magnetics = new List<Magnetic>();

	public static MagneticUnion Create() {
		return Tile.GetNewRawTile().gameObject.AddComponent<MagneticUnion>();
	}

	/// <summary>
	/// Takes in every tile of the other union, which is destroyed once it is empty.
	/// </summary>
	public void Merge(MagneticUnion other) {
		foreach (var magnetic in other.magnetics.ToArray()) {
			magnetic.Union = this;
		}
	}

	void FixedUpdate() {
		var leader = magnetics.Find(m => !m.isDummy && m.GetTile().dragable.isDragging);
		var shift = Vector3.zero;
		if (leader != null && leader.GetTile().dragable.targetPosition != Vector3.zero) {
			shift = leader.GetTile().dragable.targetPosition - leader.transform.position;
			shift.y = 0;
			// Each member's constraint points pull the shift back as they would a lone tile's target.
			foreach (var magnetic in magnetics) {
				var legacyDragable = magnetic.GetTile().dragable.legacyDragable;
				if (legacyDragable == null) {
					continue;
				}
				foreach (var point in legacyDragable.constraintPoints) {
					var target = magnetic.transform.position + shift;
					if (point.IsIntersectingBy(target)) {
						shift = point.GetNonIntersectingPosition(target) - magnetic.transform.position;
					}
				}
			}
		}
		// Onto the target in one step, no faster than the movement manager moves a dragged tile; the
		// union stops when let go.
		var maxSpeed = MS_MovementManager.Instance.maxSpeed;
		var velocity = shift / Time.fixedDeltaTime;
		rigidbody.velocity = velocity.magnitude > maxSpeed ? velocity.normalized * maxSpeed : velocity;
	}
}
