/*
 * Static helpers that snap rigidbodies and transforms onto a square grid in x and z and round
 * their yaw to a grid angle, with the spacing and angle read from the singleton instance.
 * MS_Dragable calls AlignTileToGrid each physics step while a tile is idle. That call goes through
 * AlignRigidbody, which asks GetAlignedPosition for a target and then eases the body toward it
 * over several steps instead of jumping.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MS_Grid : Singleton<MS_Grid> {
    public enum Direction {
        /// <summary>
        /// Opposite directions are negatives of each other, so negating a value gives its reverse.
        /// </summary>
        None = 0,
        Left = -1, Front = 2, Right = 1, Back = -2, Up = 3, Down = -3
    }
    public bool isAligning = true;
    public float gridValue = 0.25f;
    public float gridAngle = 45;

    public static Vector3 GetVector3(Direction direction) {
        return GetVector3(direction, null);
    }
    /// <summary>
    /// Uses the parent's own axes when a transform is given, and world axes otherwise. Up, Down and
    /// None give a zero vector.
    /// </summary>
    public static Vector3 GetVector3(Direction direction, Transform parentTransform) {
        Vector3 vector;
        bool noParent = parentTransform == null;
        switch (direction) {
            case Direction.Left:
                vector = !noParent && parentTransform != null ? -parentTransform.right : Vector3.left;
                break;
            case Direction.Front:
                vector = !noParent && parentTransform != null ? parentTransform.forward : Vector3.forward;
                break;
            case Direction.Right:
                vector = !noParent && parentTransform != null ? parentTransform.right : Vector3.right;
                break;
            case Direction.Back:
                vector = !noParent && parentTransform != null ? -parentTransform.forward : -Vector3.forward;
                break;
            default:
                vector = Vector3.zero;
                break;
        }
        return vector;
    }
    /// <summary>
    /// Lists one direction per nonzero x or z sign. For example, (-1, 0, 2) gives Left and Front,
    /// and a zero vector gives an empty list.
    /// </summary>
    public static List<Direction> GetDirections(Vector3 vector) {
        List<Direction> directions = new List<Direction>();
        if (vector.x < 0) {
            directions.Add(Direction.Left);
        }
        if (vector.z > 0) {
            directions.Add(Direction.Front);
        }
        if (vector.x > 0) {
            directions.Add(Direction.Right);
        }
        if (vector.z < 0) {
            directions.Add(Direction.Back);
        }
        return directions;
    }

	public static float GridValue {
		get {
			return MS_Grid.Instance.gridValue;
		}
	}
	public static float GridAngle {
		get {
			return MS_Grid.Instance.gridAngle;
		}
	}

    public static void AlignTransformToGrid(Transform transfrom) {
        var gridX = GridValue;
        var gridZ = GridValue;

        // Rounds x and z to the nearest grid multiple: with spacing 0.25, x 1.1 becomes 1.0, while
        // y is kept.
        Vector3 alignedPosition = new Vector3(Mathf.Round(transfrom.position.x / gridX) * gridX, transfrom.position.y, Mathf.Round(transfrom.position.z / gridZ) * gridZ);

        // Moves only part of the way each call: with a fixed step of 0.02 that is 6% of the
        // remaining distance.
        transfrom.position = Vector3.Lerp(transfrom.position, alignedPosition, Time.fixedDeltaTime * 3);
    }
    public static void AlignRigidbody(Rigidbody body) {
        AlignRigidbody(body, true, true, Vector3.zero);
    }
    public static void AlignRigidbody(Rigidbody body, bool alligningX, bool alligningZ, Vector3 aligningPoint) {
        if (!Instance.isAligning) {
            return;
        }
        Vector3 alignedPosition = GetAlignedPosition(body, alligningX, alligningZ, aligningPoint);
        // A zero result means no position or rotation change is needed, so the rotation step is
        // skipped too.
        if (alignedPosition == Vector3.zero) {
            // Already aligned
            return;
        }

        // With a fixed step of 0.02, each call covers 30% of the remaining distance.
        Vector3 toPosition = Vector3.Lerp(body.position, alignedPosition, 1f * 15 * Time.fixedDeltaTime);
        body.MovePosition(toPosition);

        var nowAngle = body.rotation.eulerAngles.y;
        var aligningAngle = Mathf.Round(nowAngle / GridAngle) * GridAngle;

        // don't align tiles rotated not on 90 degrees value
        if ((int)aligningAngle % 90 == 0) {
            if ((float)Math.Round(nowAngle, 4) == aligningAngle) {
                return;
            }

            Quaternion toRotation = Quaternion.Slerp(body.rotation, Quaternion.AngleAxis(aligningAngle, Vector3.up), 15 * Time.deltaTime);
            body.MoveRotation(toRotation);
        }

    }
    public static Vector3 GetAlignedPosition(Rigidbody body, bool alligningX, bool alligningZ, Vector3 aligningPoint) {
        float gridX = GridValue, gridZ = GridValue;

        Vector3 currentPos = Vector3.zero;
        // A zero aligning point means none, so the body's own position is snapped. A point exactly
        // at the world origin is treated the same way.
        if (aligningPoint == Vector3.zero) {
            currentPos = body.position;
        }
        else {
            currentPos = aligningPoint;
        }
        // Rounding to four decimals keeps float noise from counting as misalignment in the
        // equality test below.
        float currentX = (float)Math.Round(currentPos.x, 4);
        float currentY = (float)Math.Round(currentPos.y, 4);
        float currentZ = (float)Math.Round(currentPos.z, 4);
        currentPos = new Vector3(currentX, currentY, currentZ);

        float newX = 0, newZ = 0;

        if (alligningX) {
            newX = Mathf.Round(currentPos.x / gridX) * gridX;
        }
        else {
            newX = currentX;
        }
        if (alligningZ) {
            newZ = Mathf.Round(currentPos.z / gridZ) * gridZ;
        }
        else {
            newZ = currentZ;
        }


        Vector3 newPos = new Vector3(newX, currentPos.y, newZ);


        // Snaps the aligning point, then shifts the body by the same offset. A point at x 1.1
        // moves to 1.0, so a body at x 3.0 is moved to 2.9.
        if (aligningPoint != Vector3.zero) {
            Vector3 distanceVector = newPos - aligningPoint;
            newPos = body.position + distanceVector;
            currentPos = body.position;
        }


        // Returns the zero marker only when the position is already on the grid and the rounded
        // yaw is a multiple of the grid angle.
        if (currentPos == newPos && (float)Math.Round(body.rotation.eulerAngles.y, 4) % GridAngle == 0) {
            return Vector3.zero;
        }
        return newPos;
    }

    public static void AlignTileToGrid(Tile tile) {
        if (tile == null) {
            return;
        }
        var aligningPoint = Vector3.zero;

        // Uses Unity's object-to-bool conversion, so an unassigned aligning point leaves the zero
        // marker.
        if (tile.aligningPoint) {
            aligningPoint = tile.aligningPoint.position;
        }

        AlignRigidbody(tile.rigidbody, tile.isXAlligning, tile.isZAlligning, aligningPoint);
    }
}
