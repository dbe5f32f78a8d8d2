/*
 * Marks a LegacyDragable as blocked in one World.Direction and records what blocks it: a
 * Rigidbody, a Transform with a collider, or another LegacyDragable. Create takes an instance from
 * the "constraint" pool when PoolManager is defined and otherwise adds a new component. Install
 * then clears the instance and stamps its direction and birth time. Unless it is timeless, Update
 * retires the constraint once it has gone more than lifetime seconds without Prolong or Renew. A
 * pooled instance is despawned and an unpooled one is destroyed, and pool despawning calls Reset
 * through the stateChanged event.
 */
using UnityEngine;
using System.Collections;
using Stool;

public class Constraint : MonoBehaviour {
    /// <summary>
    /// Seconds a constraint stays valid after its last Install or Prolong. The dragables refresh
    /// their constraints every 0.05 s, so this covers roughly five refreshes that fail to renew it.
    /// </summary>
    private static float lifetime = 0.25f;

    public LegacyDragable dragable;
    public LegacyDragable constrainedByDragable;
    public Rigidbody constrainedByRigidbody;
    public Transform constrainedByTransformWithACollider;

    private float bornTime;
    private World.Direction _direction;

    private bool isInitialized;
    private bool isInstalled;

    private PoolObject poolObject;

    private bool isUninstalling;

    private bool isTimeless;

    /// <summary>
    /// Install must run before target and blocker are assigned, because Install calls Reset, which
    /// nulls them. A blocker of any other type, or null, leaves all three constrainedBy fields
    /// null.
    /// </summary>
    public static Constraint Create(World.Direction constrainedDirection, LegacyDragable target = null, object constrainedByObject = null, bool isTimeless = false) {
        Constraint constraint = null;
        // Initialize subscribes to the pool event only on the first selection of an instance, so
        // reused instances never get duplicate handlers.
        if (PoolManager.isDefined && (constraint = PoolManager.Select<Constraint>("constraint")) != null) {
            constraint.Initialize();
            constraint.poolObject.isSpawned = true;
        } else {
            // A fresh component skips Initialize, so poolObject stays null and Update destroys it
            // instead of despawning it.
            constraint = HComponent.Create<Constraint>();
        }
        constraint.isTimeless = isTimeless;
        constraint.Install(constrainedDirection);
        constraint.dragable = target;
        if (constrainedByObject is Rigidbody) {
            constraint.constrainedByRigidbody = (Rigidbody)constrainedByObject;
        } else if (constrainedByObject is Transform) {
            constraint.constrainedByTransformWithACollider = (Transform)constrainedByObject;
        } else if (constrainedByObject is LegacyDragable) {
            constraint.constrainedByDragable = (LegacyDragable)constrainedByObject;
        }
        return constraint;
    }

    private void Initialize() {
        if (isInitialized) {
            return;
        }
        isInitialized = true;
        poolObject = GetComponent<PoolObject>();
        if (poolObject != null) {
            poolObject.stateChanged += OnReset;
        }
    }

    private void OnReset(object sender, PoolObjectStateChangeEventArgs e) {
        if (e.state == PoolObject.SpawnState.BeganDespawning) {
            Reset();
        }
    }

    private void Install(World.Direction constrainedDirection) {
        Reset();
        direction = constrainedDirection;
        bornTime = Time.time;
        isInstalled = true;
        // Install detaches a pooled instance to the scene root while it is in use, and Reset moves
        // it back under its pool.
        gameObject.name = "~constraint " + direction.ToString();
        if (poolObject != null) {
            poolObject.transform.parent = null;
        }
    }

    private void Reset() {
        direction = World.Direction.None;
        bornTime = 0;
        dragable = null;
        constrainedByDragable = null;
        constrainedByRigidbody = null;
        constrainedByTransformWithACollider = null;
        isInstalled = false;
        isUninstalling = false;
        gameObject.name = "~constraint";
        if (poolObject != null) {
            poolObject.transform.parent = poolObject.pool.transform;
        }
    }

    void Update() {
        if (!isInstalled || isTimeless) {
            return;
        }
        // isExpired is also true when the constraint is not installed, but that case never gets
        // here because of the guard above.
        if (isExpired) {
            if (poolObject != null) {
                poolObject.isSpawned = false;
            }
            else {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// The isUninstalling flag makes a second call that arrives during the wait exit at once, so
    /// only one delayed despawn is pending at a time.
    /// </summary>
    IEnumerator UninstallInSecCo(float time) {
        if (isUninstalling) {
            yield break;
        }
        isUninstalling = true;
        yield return new WaitForSeconds(time);
        isUninstalling = false;
        if (poolObject != null) {
            poolObject.isSpawned = false;
        } else {
            Destroy(gameObject);
        }
    }

    public World.Direction direction {
        get {
            return _direction;
        }
        private set {
            _direction = value;
        }
    }

    public void Prolong() {
        bornTime = Time.time;
    }

    public void Renew(World.Direction constrainedDirection) {
        Install(constrainedDirection);
    }

    public bool isExpired {
        get {
            if (!isInstalled) {
                return true;
            } else {
                // Example: bornTime 10.0 and Time.time 10.3 give 0.3 > 0.25, so the constraint is
                // expired; at 10.2 it is still valid.
                return Time.time - bornTime > lifetime;
            }
        }
    }
}
