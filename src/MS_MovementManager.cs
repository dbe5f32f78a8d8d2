/*
 * A scene singleton that moves the one dragged MS_Dragable each physics step. It takes the first
 * dragable with isDragging set, sets velocity toward its targetPosition scaled by maxSpeed, and
 * clamps each axis to maxSpeed. In legacy mode the target is first pushed out of the
 * LegacyDragable's constraint points. UpdateConstraints sorts a direction's MS_Constraints and
 * marks recipients as blocked in that direction. Update prunes destroyed dragables.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class MS_MovementManager : Singleton<MS_MovementManager> {
    /// <summary>
    /// Picks the movement path each FixedUpdate: the plain velocity path, or the legacy path that
    /// clips the target with LegacyDragable constraint points.
    /// </summary>
    public bool legacyIsOn = false;

    public LayerMask unmovable;

    public float maxSpeed = 100;

    public List<MS_Dragable> dragables = new List<MS_Dragable>();
    public List<MS_Constraint> constraints = new List<MS_Constraint>();

    private List<MS_Constraint> constrsLeft = new List<MS_Constraint>();
    private List<MS_Constraint> constrsFront = new List<MS_Constraint>();
    private List<MS_Constraint> constrsRight = new List<MS_Constraint>();
    private List<MS_Constraint> constrsBack = new List<MS_Constraint>();

    // Use this for initialization
    void Start() {

    }

    void FixedUpdate() {
        if (!legacyIsOn) {
            UpdatePosition();
        }
        else {
            UpdatePositionLegacy();
        }
    }

    void Update() {
        dragables.RemoveAll(d => { return d == null; });
    }

    /// <summary>
    /// Bubble sort on a copy: Left by ascending x, Right by descending x, Front by descending z,
    /// Back by ascending z. Any other direction leaves the order as it is.
    /// </summary>
    void UpdateConstraints(World.Direction direction, List<MS_Constraint> constraints) {
        MS_Constraint[] constrs = constraints.ToArray();
        MS_Constraint temp;
        for (int i = 0; i < constrs.Length; i++) {
            for (int k = 0; k < constrs.Length - 1; k++) {
                bool isOutOfOrder = false;
                switch (direction) {
                    case World.Direction.Left:
                        isOutOfOrder = constrs[k].position.x > constrs[k + 1].position.x;
                        break;
                    case World.Direction.Front:
                        isOutOfOrder = constrs[k].position.z < constrs[k + 1].position.z;
                        break;
                    case World.Direction.Right:
                        isOutOfOrder = constrs[k].position.x < constrs[k + 1].position.x;
                        break;
                    case World.Direction.Back:
                        isOutOfOrder = constrs[k].position.z > constrs[k + 1].position.z;
                        break;
                }
                if (isOutOfOrder) {
                    temp = constrs[k + 1];
                    constrs[k + 1] = constrs[k];
                    constrs[k] = temp;
                }
            }
        }
        constraints = constrs.ToList();
        foreach (var constr in constraints) {
            Debug.Log(constr.distance);
            // Only constraints with a gap of 0.02 or less block movement.
            if (constr.distance <= 0.02f) {
                // A layer bit test, for example layer 8 gives mask 256. A giver on an unmovable
                // layer blocks directly, and any other giver blocks only when its dragable is
                // already blocked in this direction.
                var constrainerMask = 1 << constr.giver.gameObject.layer;
                if ((unmovable.value & constrainerMask) > 0) {
                    constr.recipient.activeConstraintDirections.Add(direction);
                }
                else {
                    var constrainer = constr.giver.dragable;
                    if (constrainer != null && constrainer.activeConstraintDirections.Find(ac => ac == direction) == direction) {
                        constr.recipient.activeConstraintDirections.Add(direction);
                    }
                }
            }
        }
    }

    void UpdatePosition() {
        MS_Dragable dragable = dragables.Find(d => { return d.isDragging == true; });
        // A targetPosition of Vector3.zero is taken to mean no target, so nothing is moved.
        if (dragable == null || dragable.targetPosition == Vector3.zero) {
            return;
        }
        if (dragable.isRotating) {
            return;
        }
        Vector3 target = dragable.targetPosition;
        foreach (MS_Constraint c in constraints) {
        }

        // Example: with maxSpeed 100, a target 0.5 units ahead on x gives 50 on that axis, while 2
        // units gives 200, which is clamped to 100.
        Vector3 velocity = (target - dragable.transform.position) * maxSpeed;
        float x = velocity.x;
        float y = velocity.y;
        float z = velocity.z;
        x = Mathf.Abs(x) > maxSpeed ? maxSpeed * (x / Mathf.Abs(x)) : x;
        y = Mathf.Abs(y) > maxSpeed ? maxSpeed * (y / Mathf.Abs(y)) : y;
        z = Mathf.Abs(z) > maxSpeed ? maxSpeed * (z / Mathf.Abs(z)) : z;

        velocity = new Vector3(x, y, z);

        // Kinematic bodies are left alone, since setting velocity on them would have no effect.
        if (!dragable.rigidbody.isKinematic) {
            dragable.rigidbody.velocity = velocity;
        }
    }

    void UpdatePositionLegacy() {
        MS_Dragable dragable = dragables.Find(d => { return d.isDragging == true; });
        if (dragable == null || dragable.targetPosition == Vector3.zero) {
            return;
        }
        if (dragable.isRotating) {
            return;
        }
        if (dragable.rigidbody.isKinematic) {
            return;
        }
        Vector3 target = dragable.targetPosition;
        LegacyDragable legacy = dragable.legacyDragable;
        // Points are applied in list order, so each later point tests the target as already
        // adjusted by the earlier ones.
        if (legacy.constraintPoints.Count > 0) {
            foreach (var p in legacy.constraintPoints) {
                if (p.IsIntersectingBy(target)) {
                    target = p.GetNonIntersectingPosition(target);
                }
            }
        }
        Vector3 velocity = (target - legacy.transform.position) * maxSpeed;
        float x = velocity.x;
        float y = velocity.y;
        float z = velocity.z;
        x = Mathf.Abs(x) > maxSpeed ? maxSpeed * (x / Mathf.Abs(x)) : x;
        y = Mathf.Abs(y) > maxSpeed ? maxSpeed * (y / Mathf.Abs(y)) : y;
        z = Mathf.Abs(z) > maxSpeed ? maxSpeed * (z / Mathf.Abs(z)) : z;

        velocity = new Vector3(x, y, z);

        legacy.rigidbody.velocity = velocity;
    }
}
