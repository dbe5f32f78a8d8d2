/*
 * A rigidbody block that uses its child Raycasters to detect neighbours and keeps two kinds of
 * blocking data: Constraint components, which are timed blocked directions, and ConstraintPoints,
 * which MS_MovementManager uses to clip drag targets. UpdateConstraints runs every 0.05 s from the
 * block's own coroutine while its MS_Dragable is active. A block touching a static or kinematic
 * obstacle gets a constraint in that direction. A block touching a moving dragable inherits any
 * constraint that dragable already has in the same direction. A second pass pushes mirrored
 * constraints and points into a neighbour's pending lists, which that neighbour merges in its next
 * UpdateConstraints.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[RequireComponent(typeof(Rigidbody))]
public class LegacyDragable : MonoBehaviour, ISimpleTouchGestures {
    private DragableManager manager;

    private float distanceToHitFromPoint;
    private bool _isDragging = false;
    private Tile tile;

    private MS_Dragable modernDragable;

    public Vector3 hitPosition;
    public float hitDistance;

    private bool _isUnmovable;

    private float updateConstraintsTime = 0.05f;

    public List<Constraint> constraints = new List<Constraint>();
    public List<ConstraintPoint> constraintPoints = new List<ConstraintPoint>();

    public bool isGettingRaycastersAutomaticly = true;
    public List<Raycaster> raycasters = new List<Raycaster>();

    public bool isCheckingForMovementConstraints = true;
    public bool isCheckingForMovementConstraintsAllTheTime = true;

    private bool showConstraints = true;

    private bool isVulnerableForTouch = true;
    
    void Start() {
        tile = GetComponent<Tile>();

        // GetComponentsInChildren leaves out inactive children by default, so raycasters that are
        // inactive at Start are never collected.
        if(isGettingRaycastersAutomaticly) {
            raycasters = GetComponentsInChildren<Raycaster>().ToList();
        }
        modernDragable = GetComponent<MS_Dragable>();
    }

    void OnEnable() {
        // Each enable starts a new refresh loop. The loop ends for good when the block becomes
        // inactive or unmovable, and setting isActive back to true re-enables the component and
        // restarts it through this method.
        StartCoroutine(UpdateConstraintsCo());
    }

    IEnumerator UpdateConstraintsCo() {
        while (true) {
            yield return new WaitForSeconds(updateConstraintsTime);
            if(!_isActive || _isUnmovable) {
                yield break;
            }
            // Without an MS_Dragable component the block counts as inactive here, so its points
            // and pending data are cleared on every tick.
            bool isActive = modernDragable != null && modernDragable.isActive;
            if (isCheckingForMovementConstraints && isActive) {
                UpdateConstraints();
            }
            else {
                constraintPoints.Clear();
                newConstraintPoints.Clear();
                newConstraints.Clear();
            }
        }
    }

    private void OnDrawGizmos() {
    }

    private void OnDrawGizmosSelected() {
        Gizmos.color = Color.blue;
        if(showConstraints) {
            foreach (var c in constraintPoints) {
                // The point's Value is drawn as a z line for Front and Back and as an x line for
                // Left and Right. Each line is 20000 units long at the point's height.
                if (c.Direction == World.Direction.Front || c.Direction == World.Direction.Back) {
                    Gizmos.DrawLine(new Vector3(-10000, c.Position.y, c.Value)
                        , new Vector3(10000, c.Position.y, c.Value));
                }
                else if (c.Direction == World.Direction.Left || c.Direction == World.Direction.Right) {
                    Gizmos.DrawLine(new Vector3(c.Value, c.Position.y, -10000)
                        , new Vector3(c.Value, c.Position.y, 10000));
                }
            }
        }
    }

    public bool isUnmovable {
        get {
            return _isUnmovable;
        } set {
            if (value == _isUnmovable) {
                return;
            }
            _isUnmovable = value;
            // An unmovable block is kinematic, so physics velocity no longer moves it.
            if (_isUnmovable) {
                rigidbody.isKinematic = true;
            }
            else {
                rigidbody.isKinematic = false;
            }
        }
    }

    /// <summary>
    /// Unlike UpdateConstraints, this also discards the current constraints and anything pending
    /// from neighbours before rebuilding.
    /// </summary>
    public void SetNewConstraints() {
        if(isUnmovable) {
            return;
        }
        constraints.Clear();
        constraintPoints.Clear();
        newConstraintPoints.Clear();
        newConstraints.Clear();
        UpdateConstraints();
    }

    public void UpdateConstraints() {
        // Keeps only live, unexpired constraints owned by this block. It then adopts the
        // constraints that neighbours queued since the last refresh.
        constraints.RemoveAll(c => c == null || c.isExpired || c.dragable != this);
        constraintPoints.Clear();
        constraints.AddRange(newConstraints);
        newConstraints.Clear();
        List<RaycasterHitInfo> hits = new List<RaycasterHitInfo>();
        Constraint constraint = null;
        foreach (var raycaster in raycasters) {
            if(!raycaster.gameObject.activeSelf) {
                continue;
            }
            foreach (var direction in raycaster.TargetGlobalDirections) {
                var hitInfo = raycaster.Cast(direction, 10);
                if (!hitInfo.hitTransorm) {
                    continue;
                }
                hits.Add(hitInfo);
                var hit = hitInfo.hit;
                var firingPoint = hitInfo.firingPoint;
                var otherDragable = hitInfo.dragable;

                distanceToHitFromPoint = hitInfo.distanceToHitFromPoint;

                bool isBetweenPoints;
                // If the hit lies closer to the raycaster than the firing point does, the obstacle
                // already overlaps the block. The distance is made negative so it always passes
                // the minDistance check, for example 0.1 becomes -0.1.
                if (Vector3.Distance(hitInfo.raycasterTransform.position, hit.point) < Vector3.Distance(hitInfo.raycasterTransform.position, firingPoint)) {
                    isBetweenPoints = true;
                    distanceToHitFromPoint *= -1;
                }
                else {
                    isBetweenPoints = false;
                }
                // The offset from firing point to hit is applied to the block's position. Example:
                // firing point (1,0,0), hit (1.5,0,0) and position (0,0,0) give (0.5,0,0).
                var constraintPosition = hit.point - firingPoint + AligningPoint;
                var constraintPoint = new ConstraintPoint(direction, constraintPosition, raycaster.minDistance);
                // Static or kinematic obstacle: the point is recorded at any range up to 10, but a
                // constraint is created or prolonged only within minDistance.
                if (hitInfo.rigidbody == null || (hitInfo.rigidbody != null && hitInfo.rigidbody.isKinematic)) {
                    if (distanceToHitFromPoint <= raycaster.minDistance)
                    {
                        constraint = constraints.Find(c => c.direction == direction);
                        if(constraint == null) {
                            object constrainedByObject = null;
                            if(hitInfo.rigidbody != null) {
                                constrainedByObject = hitInfo.rigidbody;
                            }else {
                                constrainedByObject = hitInfo.hitTransorm;
                            }
                            // Prolong on an existing constraint stops it from expiring. A new one
                            // records the hit's rigidbody if there is one, and otherwise its
                            // transform.
                            constraints.Add(Constraint.Create(direction, this, constrainedByObject));
                        }
                        else {
                            constraint.Prolong();
                        }
                    }
                    constraintPoints.Add(constraintPoint);
                }else if(otherDragable != null && otherDragable != this) {
                    Constraint targetConstraint = otherDragable.constraints.Find(c => c != null && c.direction == direction);
                    if (targetConstraint != null) {
                        if (distanceToHitFromPoint <= raycaster.minDistance) {
                            constraint = constraints.Find(c => c.direction == targetConstraint.direction);
                            if (constraint == null) {
                                targetConstraint = Constraint.Create(targetConstraint.direction, this, otherDragable);
                                constraints.Add(targetConstraint);
                            } else {
                                constraint.Prolong();
                            }
                        }
                        constraintPoints.Add(constraintPoint);
                    }
                }
            }
        }
        // Second pass: when this block is constrained in the direction whose integer value is the
        // negation of the ray's, the neighbour it hit is queued a point and, if it is close
        // enough, a constraint in that negated direction.
        foreach(var hitInfo in hits) {
            if(hitInfo.dragable == null || hitInfo.dragable == this) {
                continue;
            }
            var hit = hitInfo.hit;
            var direction = hitInfo.direction;
            var firingPoint = hitInfo.firingPoint;
            

            distanceToHitFromPoint = hitInfo.distanceToHitFromPoint;
            var isThereAnyOppositeConstraint = constraints.Find(c => (int)c.direction == -(int)direction) != null;
            if (isThereAnyOppositeConstraint) {
                var constraintDirection = (World.Direction)(-(int)direction);
                // Mirrors the first pass, with the offset hit-to-firing-point applied to the
                // neighbour's position.
                var constraintPosition = firingPoint - hit.point + hitInfo.dragable.transform.position;
                var constraintPoint = new ConstraintPoint(constraintDirection, constraintPosition, hitInfo.raycaster.minDistance);
                hitInfo.dragable.AddConstraintPointAfterUpdate(constraintPoint);
                if(hitInfo.dragable.constraints == null) {
					Debug.Log(hitInfo.dragable);
				}
                // A constraint is queued only if the neighbour has none in that direction yet and
                // the gap is within the raycaster's minDistance.
                if (hitInfo.dragable.constraints.Find(c => c != null && c.direction == constraintDirection) == null && distanceToHitFromPoint <= hitInfo.raycaster.minDistance) {
                    hitInfo.dragable.AddConstraintAfterUpdate(constraintDirection, hitInfo.dragable, this);
                }
            }
        }
        // Points queued by neighbours are appended after the clear above, so they last only until
        // the next refresh.
        constraintPoints.AddRange(newConstraintPoints);
        newConstraintPoints.Clear();
    }

    /// <summary>
    /// Casts only along raycaster directions equal to the one asked for, over a short range. Unlike
    /// UpdateConstraints, it does not skip raycasters on inactive objects.
    /// </summary>
    public bool IsFacingObstacle(World.Direction direction, float hitDistance = 0.01f) {
        var hits = new List<RaycasterHitInfo>();
        foreach (var raycaster in raycasters) {
            foreach (var dir in raycaster.TargetGlobalDirections) {
                if (dir != direction) {
                    continue;
                }
                var hitInfo = raycaster.Cast(dir, hitDistance);
                // Counts only hits on other objects within hitDistance, never this block itself.
                if (hitInfo.hitTransorm == null || hitInfo.hitTransorm == this.transform) {
                    continue;
                }
                Debug.Log(hitInfo.hitTransorm);
                hits.Add(hitInfo);
            }
        }
        return hits.Count > 0;
    }

	public Vector3 AligningPoint {
		get {
			return transform.position;
		}
	}

    /// <summary>
    /// An inactive block never reports itself as touchable, whatever flag is stored.
    /// </summary>
    public bool IsVulnerableForTouch {
        get {
            if (!isActive) {
                return false;
            }
            return isVulnerableForTouch;
        } set {
            isVulnerableForTouch = value;
        }
    }



    /// <summary>
    /// Pending lists that other blocks fill during their own UpdateConstraints; this block merges
    /// them and then empties them.
    /// </summary>
    public List<ConstraintPoint> newConstraintPoints = new List<ConstraintPoint>();
    public List<Constraint> newConstraints = new List<Constraint>();

    public void AddConstraintPointAfterUpdate(ConstraintPoint constraintPoint) {
        newConstraintPoints.Add(constraintPoint);
    }

    public void AddConstraintAfterUpdate(World.Direction constrainedDirection, LegacyDragable target = null, object constrainedByObject = null) {
        // The Constraint is created now, so its lifetime clock starts at once, even though it
        // joins constraints only at the target's next refresh.
        newConstraints.Add(Constraint.Create(constrainedDirection, target, constrainedByObject));
    }

    private bool _isActive = true;

    public bool isDragging {
		get {
			return _isDragging;
		}
		set {
			_isDragging = value;
		}
    }

    public bool isActive {
        get {
            return _isActive;
        }
        set {
            if (value == _isActive) {
                return;
            }
            _isActive = value;
            // Switching the component's enabled state with the flag means re-activation runs
            // OnEnable and restarts the refresh loop.
            enabled = _isActive;
        }
    }

    public void SetDragging(RaycastHit hit) {
		isDragging = true;
		// The grab point is kept in local space so it stays on the same spot of the block as the
		// block moves.
		hitPosition = transform.InverseTransformPoint(hit.point);
		hitDistance = hit.distance;
	}

	public void UnsetDragging() {
		isDragging = false;
		hitPosition = Vector3.zero;
		hitDistance = 0;
	}

    public void OnTap(TargetedTouch targetedTouch) {
    }

    public void OnDoubleTap(TargetedTouch targetedTouch) {
    }

    public void OnTouchMove(TargetedTouch targetedTouch) {
    }

}
