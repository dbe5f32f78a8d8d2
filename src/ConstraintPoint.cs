using UnityEngine;

/// <summary>
/// A limit a raycaster found for a dragged block: an obstacle lies in Direction, and Position is
/// where the block's pivot would touch it. The pivot may come no nearer than minDistance, the
/// distance at which LegacyDragable counts the obstacle as touching. Left and Back are lower
/// bounds, Right and Front upper bounds, as for MS_Constraint.
/// </summary>
public class ConstraintPoint {
	float minDistance;

	public ConstraintPoint(World.Direction direction, Vector3 position, float minDistance) {
		Direction = direction;
		Position = position;
		this.minDistance = minDistance;
	}

	public World.Direction Direction { get; private set; }
	public Vector3 Position { get; private set; }

	/// <summary>
	/// The bound on x for Left and Right, on z for Front and Back; 0 for any other direction.
	/// </summary>
	public float Value {
		get {
			switch (Direction) {
				case World.Direction.Left:
					return Position.x + minDistance;
				case World.Direction.Right:
					return Position.x - minDistance;
				case World.Direction.Back:
					return Position.z + minDistance;
				case World.Direction.Front:
					return Position.z - minDistance;
			}
			return 0;
		}
	}

	public bool IsIntersectingBy(Vector3 position) {
		switch (Direction) {
			case World.Direction.Left:
				return position.x < Value;
			case World.Direction.Right:
				return position.x > Value;
			case World.Direction.Back:
				return position.z < Value;
			case World.Direction.Front:
				return position.z > Value;
		}
		return false;
	}

	/// <summary>
	/// Moves the position back onto the bound on the constrained axis only; a position within the
	/// bound comes back unchanged.
	/// </summary>
	public Vector3 GetNonIntersectingPosition(Vector3 position) {
		if (IsIntersectingBy(position)) {
			if (Direction == World.Direction.Left || Direction == World.Direction.Right) {
				position.x = Value;
			}
			else {
				position.z = Value;
			}
		}
		return position;
	}
}
