/*
 * A scene singleton that holds drag tuning values and a static isActive switch, which reads and
 * writes through Instance. GetLimitedVelocity caps each axis of a velocity separately at speed.
 */
using UnityEngine;
using System.Collections.Generic;

public class DragManager : Singleton<DragManager> {

	private Transform dragTransform;
	private LegacyDragable dragable;
	private TouchInfo touch;

	private float hitDistance;
	private Vector3 dragTransformHitPosition;

	private Ray ray;
	private RaycastHit hit;

	private RaycastHit newHit;

	public List<TargetedTouch> targetedTouches = new List<TargetedTouch>();

    private bool isActiveCached = true;

	private Vector3 targetPosition;
	public float maxDistanceFromHitPoint = 1;
	public float maxDistanceFromBody = 0.3f;
	public float speed = 100;
	private Vector3 lastPosition;

	public LayerMask cullingMask;

    // Update is called once per frame
    void Update() {
    }

    private TargetedTouch targetedTouch;

    /// <summary>
    /// Each component is clamped separately while keeping its sign, so the total magnitude can
    /// still exceed speed. Example: with speed 100, (250, -30, -400) becomes (100, -30, -100).
    /// </summary>
    Vector3 GetLimitedVelocity(Vector3 velocity) {
        var x = velocity.x;
        var y = velocity.y;
        var z = velocity.z;
        var maxSpeed = speed;
        x = Mathf.Abs(x) > maxSpeed ? maxSpeed * (x / Mathf.Abs(x)) : x;
        y = Mathf.Abs(y) > maxSpeed ? maxSpeed * (y / Mathf.Abs(y)) : y;
        z = Mathf.Abs(z) > maxSpeed ? maxSpeed * (z / Mathf.Abs(z)) : z;
        return new Vector3(x, y, z);
    }

    /// <summary>
    /// Accessing this property goes through Instance, so a DragManager must be available.
    /// </summary>
    public static bool isActive {
        get {
            return Instance.isActiveCached;
        } set {
            Instance.isActiveCached = value;
        }
    }
}
