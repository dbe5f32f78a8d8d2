/*
 * Keeps a draggable corner handle of a tile settling on one of two tile-local positions, the start
 * where the tracked point began and the position of endPoint. FixedUpdate refreshes the point's
 * distances to both, and Update then moves the handle each frame unless a neighbouring handler is
 * active. The handle goes to a target set by ReachTargetPosition, stays on whichever position it
 * already sits on, or, when it is not being dragged, eases to the nearer of the two. Indicator
 * objects are shown or hidden from the progress ratio of whichever handler is active. Initialize
 * must run first; until then the per-frame methods do nothing and IsActive reports false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[RequireComponent(typeof (MS_Transform2D))]
[RequireComponent (typeof (BoxCollider))]
public class CornerModificationHandler : MonoBehaviour, ISimpleTouchGestures {

	protected MS_Transform2D dragable;
	protected BoxCollider boxCollider;

	public Tile tile;
	public Transform endPoint;
	public Transform indicator;
	public Transform indicator2;
	public List<TriangleIndicator> indicatorsTriangle;
	public List<CornerModificationHandler> neighbours;

	public Vector3 squareSignPosition;

	public Transform point;
	public Transform pointIndicator;
	public Collider limits;
	public List<Raycaster> raycasters = new List<Raycaster>();

	public float smooth = 100.0f;
	public bool isActive = false;

	public Vector3 initPointLocalPosition;
	public Vector3 endPointLocalPosition;

	public bool isReachingTargetPosition;

	private CornerModificationHandler activeNeighbourHandler;
	private Vector3 targetPointPosition;
	public Vector3 currentPointPosition;

	private float distanceToInit;
	private float distanceToEnd;

	protected bool initizlized;

	public float distanceToInitPosAlpha;

	public void Initialize() {
		if (initizlized) return;

		initizlized = true;
		
		dragable = GetComponent<MS_Transform2D>();
		boxCollider = GetComponent<BoxCollider>();
		
		// Both positions are kept in the tile's local space, so they stay valid when the tile
		// moves or rotates.
		initPointLocalPosition = tile.transform.InverseTransformPoint(point.position);
		endPointLocalPosition = tile.transform.InverseTransformPoint(endPoint.position);

		foreach (var triangle in indicatorsTriangle) {
			triangle.Initialize();
		}

		// Distances are filled in before the first UpdateHandler, so IsActive and the
		// nearest-position choice have values on that call.
		UpdateDistances();
		UpdateHandler();

	}

	public void Reset() {
		pointIndicator.position = point.position;
		indicator2.gameObject.SetActive(true);
	}

	protected void FixedUpdate() {
		if (!initizlized) return;

		UpdateDistances();
	}

	protected void Update() {
		UpdateHandler();
	}

	protected void UpdateDistances() {
		currentPointPosition = tile.transform.InverseTransformPoint(point.position);

		distanceToInit = Vector3.Distance(currentPointPosition, initPointLocalPosition);
		distanceToEnd = Vector3.Distance(currentPointPosition, endPointLocalPosition);
	}

	protected void UpdateHandler() {
		if (!initizlized) return;

		// The ratio is the point's distance from endPoint over the start-to-end distance, so it is
		// 1 at the start and 0 at the end. For example, with start and end 2 apart and the point
		// 0.5 from the end, it is 0.25.
		distanceToInitPosAlpha = Vector3.Distance(point.position, endPoint.position) / Vector3.Distance(initPointLocalPosition, endPointLocalPosition);

		// This is the first neighbour reporting IsActive, or null.
		activeNeighbourHandler = neighbours.Find(h => h.IsActive);

		UpdateIndicator();

		// While a neighbour is active this handler is not moved; only its indicators are updated.
		if (activeNeighbourHandler != null) return;

		if (isReachingTargetPosition) {

			// A forced target is chased until it is reached or a drag begins. MovePoint still runs
			// once on the frame the flag clears.
			if (IsCloseToHighPriorityPosition || dragable.isDragging) {
				isReachingTargetPosition = false;
			}

			MovePoint(targetPointPosition);

		}
		else if (IsCloseToInitPosition) {

			targetPointPosition = initPointLocalPosition;
			MovePoint(targetPointPosition);

		}
		else if (IsCloseToEndPosition) {

			targetPointPosition = endPointLocalPosition;
			MovePoint(targetPointPosition);
		}
		else {

			// Leaving the limits bounds ends the drag, so the snap below takes over in the same
			// frame.
			if (dragable.isDragging && limits != null) {
				if (!limits.bounds.Contains(point.position)) {
					dragable.isDragging = false;
				}
			}
			
			if (!dragable.isDragging) {
				// A tie goes to the start position.
				if (distanceToInit <= distanceToEnd) {
					targetPointPosition = initPointLocalPosition;
				}
				else {
					targetPointPosition = endPointLocalPosition;
				}
				
				MovePoint(targetPointPosition);
			}
		}
	}

	public void UpdateIndicator() {
		if (activeNeighbourHandler != null) {
			// The indicator is placed by the neighbour's ratio. A ratio of 0.25 puts it 75% of the
			// way from the point to endPoint. When the ratio is NaN, as with coinciding start and
			// end, this handler's state is left unchanged.
			Vector3 indicatorPosition = Vector3.Lerp(point.transform.position, endPoint.position, 1f - activeNeighbourHandler.distanceToInitPosAlpha);
			if (!float.IsNaN(indicatorPosition.x) && !float.IsNaN(indicatorPosition.y) && !float.IsNaN(indicatorPosition.z)) {
				pointIndicator.position = indicatorPosition;
				boxCollider.enabled = false;
				indicator.gameObject.SetActive(false);
			}
		}
		else {
			indicator.gameObject.SetActive(true);
			boxCollider.enabled = true;
		}

		CornerModificationHandler handler = null;
		
		if (activeNeighbourHandler != null) {
			handler = activeNeighbourHandler;
		}
		else if (IsActive) {
			handler = this;
		}

		if (handler != null) {
			// Triangle indicators are switched on here at a ratio of 0.9 or more; this method
			// never switches them off.
			if (handler.distanceToInitPosAlpha >= 0.9f) {
				foreach (var triangle in indicatorsTriangle) {
					triangle.gameObject.SetActive(true);
				}
			}

			// Below 0.16 the active handle is close to the end. The owner of that handle also
			// hides its own indicator and collider.
			if (handler.distanceToInitPosAlpha < 0.16f) {
				indicator2.gameObject.SetActive(false);

				if (this == handler) {
					indicator.gameObject.SetActive(false);
					boxCollider.enabled = false;
				}
			}
			else {
				indicator2.gameObject.SetActive(true);

				if (this == handler) {
					indicator.gameObject.SetActive(true);
				}
			}
		}

		foreach (var triangle in indicatorsTriangle) {
			triangle.UpdateIndicator();
		}
	}

	public bool IsActive {
		get {
			if (!initizlized) return false;

			// This counts as active while dragged, once moved 0.01 or more from the start, or when
			// within 0.001 of the end.
			if (dragable.isDragging || distanceToInit >= 0.01f || distanceToEnd <= 0.001f) {
				return true;
			}
			else {
				return false;
			}
		}
	}

	public bool IsCloseToInitPosition {
		get {
			if (Vector3.Distance (currentPointPosition, initPointLocalPosition) <= 0.001f) {
				return true;
			}
			else {
				return false;
			}
		}
	}
	
	public bool IsCloseToEndPosition {
		get {
			if (Vector3.Distance (currentPointPosition, endPointLocalPosition) <= 0.001f) {
				return true;
			}
			else {
				return false;
			}
		}
	}

	public bool IsCloseToHighPriorityPosition {
		get {
			// This compares against the last target, which may come from ReachTargetPosition
			// rather than from a snap.
			if (Vector3.Distance(currentPointPosition, targetPointPosition) <= 0.001f) {
				return true;
			}
			else {
				return false;
			}
		}
	}

	/// <summary>
	/// The target is in tile-local coordinates. It is pursued from the next UpdateHandler until
	/// reached or until a drag starts.
	/// </summary>
	public void ReachTargetPosition(Vector3 targetLocalPosition) {
		isReachingTargetPosition = true;
		targetPointPosition = targetLocalPosition;
	}

	public CornerModificationHandler GetActiveNeighbourHandler () {
		return activeNeighbourHandler;
	}

	public void SetRaycastersActive (bool value) {
		foreach (var raycaster in raycasters) {
			raycaster.gameObject.SetActive(value);
		}
	}

	public void SetRaycastersActive (bool value, List<Raycaster> except) {
		// Except also removes duplicates, so a raycaster listed twice is set only once.
		var included = raycasters.Except(except).ToList();

		foreach (var raycaster in included) {
			raycaster.gameObject.SetActive(value);
		}
	}

	public void MovePoint (Vector3 targetPosition) {
		// The point's local offset is subtracted so that the child point, not the handle's origin,
		// ends up on the target. The lerp factor 10 × deltaTime closes about a sixth of the gap
		// per frame at 60 fps.
		var targetHandlerPosition = tile.transform.TransformPoint (targetPosition) - point.transform.localPosition;
		transform.position = Vector3.Lerp (transform.position, targetHandlerPosition, 10.0f * Time.deltaTime);
	}

	public void MovePointInstantly (Vector3 targetPosition) {
		StartCoroutine(MovePointInstantlyCo(targetPosition));
	}

	private IEnumerator MovePointInstantlyCo (Vector3 targetPosition) {
		var targetHandlerPosition = tile.transform.TransformPoint (targetPosition) - point.transform.localPosition;
		transform.position = targetHandlerPosition;

		// The tile's mesh collider acts as a trigger for 0.3 s after the jump, then goes back to
		// solid.
		tile.triangle.meshCollider.isTrigger = true;
		yield return new WaitForSeconds(0.3f);
		tile.triangle.meshCollider.isTrigger = false;
	}

	//ISimpleTouchGestures
	public void OnTap (TargetedTouch targetedTouch) {
		
	}

	/// <summary>
	/// The gesture callbacks are empty; the drag state is read from the MS_Transform2D component
	/// instead.
	/// </summary>
	public void OnDoubleTap (TargetedTouch targetedTouch) {
		
	}
	
	public void OnTouchMove (TargetedTouch targetedTouch) {
		
	}
}
