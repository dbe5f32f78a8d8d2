/*
 * Casts physics rays from this object along four horizontal directions and wraps each result in a
 * RaycasterHitInfo. Directions may be read in the object's own frame, in which case GetVector3
 * takes axes from the transform or a paired point, and GetGlobalDirection rounds the result back
 * to a world direction. Points pair with targetDirections by index only when both lists have the
 * same length; otherwise the first point, if any, serves every direction. Cast fires from this
 * object's position using world vectors, and the paired point only supplies the stored firing
 * point.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class Raycaster : MonoBehaviour {
    /// <summary>
    /// Paired index by index with points when both counts match; because lookups use IndexOf, a
    /// repeated direction uses the point of its first entry.
    /// </summary>
    public List<World.Direction> targetDirections;
    public List<World.Direction> forbiddenDirections;
    public bool isUsingLocalDirections;
    public LayerMask cullingMask;
    public float minDistance = 0.01f;
    public List<Transform> points = new List<Transform>();
    public List<Transform> exceptTransforms = new List<Transform>();

    /// <summary>
    /// Holds the direction of the most recent Cast that passed the None and forbidden checks.
    /// </summary>
    World.Direction lastGlobalDirection;

    private void OnDrawGizmosSelected () {
        Gizmos.color = Color.cyan;
        foreach (World.Direction direction in targetDirections) {
            Vector3 rayDirection;
            // With matched counts, a half-length ray is drawn from each direction's point;
            // otherwise full unit rays start at this object.
            if (targetDirections.Count == points.Count) {
                Transform point = points[targetDirections.IndexOf(direction)];
                rayDirection = GetVector3 (direction) * 0.5f;
                Gizmos.DrawRay (point.position, rayDirection);
            } else {

                rayDirection = GetVector3 (direction);
                Gizmos.DrawRay (transform.position, rayDirection);
            }

        }
        if (points.Count == 0) {
            Gizmos.DrawSphere (transform.position, 0.025f);
        } else {

            foreach (Transform transform in points) {
                Gizmos.DrawSphere (transform.position, 0.025f);
            }
        }
    }
    public Vector3 GetVector3 (World.Direction direction) {
        return GetVector3 (direction, isUsingLocalDirections);
    }
    public Vector3 GetVector3 (World.Direction direction, bool isLocal) {
        Vector3 vector;
        Transform localTransform = transform;
        // Local mode takes axes from the direction's paired point when one exists, else from this
        // transform; any direction not listed below yields a zero vector.
        if (isLocal) {
            Transform point = GetPoint (direction);
            if (point != null)
                localTransform = point;
        }
        switch (direction) {

            case World.Direction.Left:
                vector = isLocal ?
                    -localTransform.right :
                    Vector3.left;
                break;
            case World.Direction.Front:
                vector = isLocal ?
                    localTransform.forward :
                    Vector3.forward;

                break;
            case World.Direction.Right:
                vector = isLocal ?
                    localTransform.right :
                    Vector3.right;

                break;
            case World.Direction.Back:
                vector = isLocal ?
                        -localTransform.forward :
                        -Vector3.forward;

                break;
            default:
                vector = Vector3.zero;
                break;
        }
        return vector;
    }
    public World.Direction GetGlobalDirection (World.Direction localDirection) {
        World.Direction direction = World.Direction.None;
        Vector3 vector = GetVector3 (localDirection);
        // Rounding to two decimals absorbs float noise, so an object turned by a multiple of 90
        // degrees still matches exactly: a right axis of (0.99999, 0, 0.00001) becomes (1, 0, 0)
        // and maps to Right, while a 45 degree turn matches nothing and returns None.
        float x = (float) System.Math.Round (vector.x, 2);
        float y = (float) System.Math.Round (vector.y, 2);
        float z = (float) System.Math.Round (vector.z, 2);
        vector = new Vector3 (x, y, z);
        if (vector == Vector3.left) {
            direction = World.Direction.Left;
        } else if (vector == Vector3.forward) {
            direction = World.Direction.Front;
        } else if (vector == -Vector3.left) {
            direction = World.Direction.Right;
        } else if (vector == -Vector3.forward) {
            direction = World.Direction.Back;
        }
        return direction; 
    }

    public List<World.Direction> TargetGlobalDirections {
        get {
            // In world mode the stored list itself is returned; in local mode a new converted list
            // is built on every read.
            if (!isUsingLocalDirections) {
                return targetDirections;
            }
            List<World.Direction> directions = new List<World.Direction>();
            foreach (World.Direction targetDirection in targetDirections) {
                directions.Add (GetGlobalDirection (targetDirection));
            }
            return directions;
        }
    }
    public RaycasterHitInfo Cast (World.Direction direction, float distance) {
        // A None or forbidden direction gets an empty hit with a zero firing point instead of a
        // ray.
        if (direction == World.Direction.None || (forbiddenDirections.Find(fb => fb == direction) == direction)) {

            return new RaycasterHitInfo (new RaycastHit (), direction, this, Vector3.zero);
        }
        lastGlobalDirection = direction;

        // The direction is treated as global, so world axes are used regardless of
        // isUsingLocalDirections.
        return Cast (GetVector3 (direction, false), direction, distance);
    }
    public RaycasterHitInfo Cast (Vector3 vectorDirection, World.Direction direction, float distance) { 
        RaycastHit hit = new RaycastHit ();
        if (exceptTransforms.Count == 0) {

            Physics.Raycast (transform.position, vectorDirection, out hit, distance, cullingMask);
        } else {

            // With exclusions, every hit within at most one unit is collected, hits on excluded
            // transforms are dropped and the nearest remaining one is kept; if none remain, the
            // default hit with no transform is returned.
            distance = distance > 1 ? 1 : distance;
            var hits = Physics.RaycastAll (transform.position, vectorDirection, distance, cullingMask).ToList ();
            foreach (Transform eT in exceptTransforms) {
                hits.RemoveAll (h => h.transform == eT);
            }

            Comparison<RaycastHit> ComparisonstDelegate = delegate (RaycastHit firstHit, RaycastHit nextHit) {
                return firstHit.distance.CompareTo (nextHit.distance);
            };

            hits.Sort (ComparisonstDelegate);
            if (hits.Count > 0) {
                hit = hits[0];
            }
        }

        // The firing point comes from the point paired with this global direction, while the ray
        // itself still starts at this object.
        return new RaycasterHitInfo (hit, direction, this, GetPointPosition (direction));
    }
    public Transform GetPoint (World.Direction direction) {
        return GetPoint (direction, true);
    }
    /// <summary>
    /// With matching counts, a direction maps to the point at its index, and one not listed to
    /// null. Otherwise the first point is shared, and null is returned when there are no points. A
    /// non-local lookup searches the global form of targetDirections.
    /// </summary>
    public Transform GetPoint (World.Direction direction, bool isLocalDirection) {
        Transform point = null;
        if (points.Count == targetDirections.Count) {
            int index;
            if (isLocalDirection) {
                index = targetDirections.IndexOf (direction);
                point = index != -1 ? points[index] : null;

            } else {

                // Global lookups search the converted list, so in local mode the index follows the
                // current rotation.
                index = TargetGlobalDirections.IndexOf (direction);
            }
            point = index != -1 ? points[index] : null;
        } else if (points.Count >= 1) {
            point = points[0];
        }
        return point;
    }
    public Vector3 GetPointPosition (World.Direction globalDirection) {
        Vector3 pointPosition = Vector3.zero;

        Transform point = GetPoint (globalDirection, false);

        if (point != null) {
            pointPosition = point.position;
        }

        return pointPosition;
    }

}
/// <summary>
/// Bundles a raycast result with its source; the dragable is filled only when the hit object has a
/// rigidbody.
/// </summary>
[System.Serializable]
public struct RaycasterHitInfo {
    public Transform raycasterTransform;
    public RaycastHit hit;
    public Transform hitTransorm;
    public float distanceToHitFromPoint;
    public Vector3 firingPoint;
    public Rigidbody rigidbody;
    public LegacyDragable dragable;
    public Raycaster raycaster;
    public World.Direction direction;
    public RaycasterHitInfo (RaycastHit hit, World.Direction direction, Raycaster raycaster, Vector3 origin) : this () {
        Set (hit, direction, raycaster, origin);
    }
    void Set (RaycastHit hit, World.Direction direction, Raycaster raycaster, Vector3 origin) {
        this.hit = hit;
        this.direction = direction;
        this.hitTransorm = hit.transform;
        this.firingPoint = origin;
        this.raycaster = raycaster;
        this.raycasterTransform = this.raycaster.transform;

        this.rigidbody = this.hit.rigidbody;
        // For a rejected cast the default hit point and the origin are both zero, giving a
        // distance of zero; without a paired point, the distance is measured from the world
        // origin.
        this.distanceToHitFromPoint = Vector3.Distance (firingPoint, this.hit.point);
        if (rigidbody != null) {

            this.dragable = rigidbody.GetComponent<LegacyDragable> ();
        }
    }
}
