/*
 * Joins, repels or separates facing magnet connectors on tiles. FixedUpdate gathers connectors
 * tagged "Merger" from a BasicTrigger that face exactly opposite and pass an alignment check.
 * UpdateTriggerInfo then merges with the matching type, pushes the others away, and clears the
 * list. A merge snaps the tile into place when the active points are within 0.05, pairs the two
 * connectors through part, marks both busy, and puts both Magnetic components into one
 * MagneticUnion. Break unpairs them after delays and drives the two tiles apart with impulses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[RequireComponent (typeof (Collider))]
public class Merger : MonoBehaviour {

	bool mergerTimeoutFlag = false;
	float mergerTimeoutTimer = 0.0f;
	float mergerTimeout = 0.1f;

	public List<Raycaster> raycasters = new List<Raycaster>();
	public List<Merger> mergersInTouch = new List<Merger>();
	public List<Collider> colliders = new List<Collider>();

	BasicTrigger basicTrigger;

	public bool isBreaking = false;
	public Magnetic magnetic;

	public List<Transform> activePoints;
	public int type;
	public int matchingMergerType;
	public Transform border;
	public bool isBusy;
	public Merger part;

	public Vector3 directionVector;
	public World.Direction direction;
	public World.Direction breakingDirection;
	public int collisionCount = 0;

	Merger otherMerger;

	public bool isIndicatorIsActive;

	private void OnEnable () {
		magnetic = transform.parent.GetComponent<Magnetic>();
		directionVector = World.GetVector3 (direction, transform);
		var mirrorNumber = (int)direction;
		// The breaking direction is the negated integer value of direction.
		breakingDirection = (World.Direction)(mirrorNumber * -1);
		StartCoroutine(OnEnableCo());
	}

	private void Awake () {
		basicTrigger = GetComponent<BasicTrigger>();
	}

	private IEnumerator OnEnableCo () {
		// A freshly enabled merger stays busy for 0.5 s, so it cannot join during that time.
		IsBusy = true;
		yield return new WaitForSeconds(0.5f);
		IsBusy = false;
		tile.rigidbody.AddForce(Vector3.zero);
	}

	private void FixedUpdate () {
		if (basicTrigger == null) {
			return;
		}

		var triggeredColliders = basicTrigger.colliders;
		Merger triggeredMerger = null;
		foreach (var col in triggeredColliders) {
			if (col.tag == "Merger" && !this.IsBusy && !tile.isDummy) {
				triggeredMerger = col.GetComponent<Merger>();

				// Only a connector facing exactly the opposite way and not busy is considered.
				if (directionVector != -triggeredMerger.directionVector || triggeredMerger.IsBusy)
					continue;

				var vectorToTriggeredActivePoint = triggeredMerger.activePoints[0].position - this.activePoints[0].position;
				var angle = Vector3.Angle(vectorToTriggeredActivePoint, activePoints[0].forward);
				var distance = Vector3.Distance(activePoints[0].position, triggeredMerger.activePoints[0].position);
				var angleOffset = 20.0f;

				// The angle filter applies only when the points are 0.15 or more apart and the
				// tile is aligning. An x-facing connector needs an angle between 70 and 110
				// degrees; a z-facing one needs an angle within 20 degrees of 0 or 180.
				if (distance >= 0.15f) {
					if (tile.isXAlligning || tile.isZAlligning) {
						if (directionVector.x != 0.0f && (angle < 90.0f - angleOffset || angle > 90.0f + angleOffset)) {
							continue;
						}

						if (directionVector.z != 0.0f && (angle > 0.0f + angleOffset && angle < 180.0f - angleOffset)) {
							continue;
						}
					}
				}

				otherMerger = triggeredMerger;
				// The same merger can be added again on each physics step until UpdateTriggerInfo
				// clears the list, and collisionCount counts those repeats.
				mergersInTouch.Add(otherMerger);
			}
		}
		
		collisionCount = mergersInTouch.Count;
	}

	void MergeWith (Merger targetMerger) {
		
		// No merge happens while the current level is inactive.
		if (Shapist.isDefined && Shapist.levelManager != null && Shapist.levelManager.currentLevel != null && Shapist.levelManager.currentLevel.status == Level.Status.Inactive)
			return;

		var mergingMaxDistanceError = 0.05f;

		Transform point = activePoints[0];
		Transform targetPoint = targetMerger.activePoints[0];

		float distance = Vector3.Distance (point.position, targetPoint.position);

		if (distance <= mergingMaxDistanceError) {
			// The tile is shifted so that its active point lands on the target's active point.
			Vector3 targetLocalPosition = targetPoint.position - tile.transform.InverseTransformPoint(point.position);
			tile.transform.position = targetLocalPosition;

			if (Shapist.isDefined && Shapist.soundManager != null) {
				SoundManager.Play("magnets_attach");
			}
			
			IsBusy = true;
			targetMerger.IsBusy = true;
			part = targetMerger;
			part.part = this;

			// If both sides have different unions, they merge. If only one side has a union, the
			// other joins it. If neither has one, a new union is created at this tile, under the
			// Magnetic's parent.
			if (magnetic.Union && targetMerger.magnetic.Union && magnetic.Union != targetMerger.magnetic.Union) {
				magnetic.Union.Merge(targetMerger.magnetic.Union);
			}
			else if (magnetic.Union && !targetMerger.magnetic.Union) {
				targetMerger.magnetic.Union = magnetic.Union;
			}
			else if (!magnetic.Union && targetMerger.magnetic.Union) {
				magnetic.Union = targetMerger.magnetic.Union;
			}
			else if (!magnetic.Union && !targetMerger.magnetic.Union) {
				var newUnion = MagneticUnion.Create();
				newUnion.transform.position = tile.transform.position;
				newUnion.transform.parent = magnetic.transform.parent;
				magnetic.Union = newUnion;
				targetMerger.magnetic.Union = newUnion;
			}
		}
		else {
			var vectorFromTargetPoint = point.position - targetPoint.position;
			// When the points are too far apart to snap, the target tile is accelerated toward
			// this merger's point.
			targetMerger.tile.rigidbody.AddForce (vectorFromTargetPoint.normalized * 100.0f, ForceMode.Acceleration);
		}
	}

	void PushAway (Merger targetMerger) {
		// The other tile is pushed along this merger's facing direction.
		targetMerger.tile.rigidbody.AddForce (directionVector * 200.0f, ForceMode.Force);
	}

	private IEnumerator CoBreak () {
		// This counts how many of the two tiles have a constraint in their breaking direction.
		int facingConstraintNum = 0;
		
		yield return new WaitForSeconds(0.1f);
		
		tile.dragable.SetNewConstraints();
		part.tile.dragable.SetNewConstraints();
		
		if (!IsBreakingDirectionIsConstrained) {
			tile.rigidbody.AddForce(-directionVector * 25.0f, ForceMode.Impulse);
		}
		else {
			facingConstraintNum++;
		}
		
		if (!part.IsBreakingDirectionIsConstrained) {
			part.tile.rigidbody.AddForce(directionVector * 25.0f, ForceMode.Impulse);
		}
		else {
			facingConstraintNum++;
		}

		tile.dragable.IsVulnerableForTouch = false;
		part.tile.dragable.IsVulnerableForTouch = false;

		yield return new WaitForSeconds(0.4f);

		// Copies are kept because part is cleared before they are used.
		var partTemp = part;
		var targetPart = part;

		basicTrigger.colliders.Clear();
		part.basicTrigger.colliders.Clear();

		IsBusy = false;
		part.IsBusy = false;
		part.part = null;
		part = null;

		// When both tiles are blocked, they try to re-merge at once. MergeWith either snaps them
		// again or pulls them together.
		if (facingConstraintNum >= 2) {
			MergeWith(targetPart);
		}

		yield return new WaitForSeconds(0.1f);

		tile.dragable.IsVulnerableForTouch = true;
		if (partTemp != null) {
			partTemp.tile.dragable.IsVulnerableForTouch = true;
		}
	}

	public bool IsBusy {
		get {
			return isBusy;
		}
		set {
			isBusy = value;

			// A busy merger disables its collider, so other triggers stop seeing it.
			if (isBusy == true && collider.enabled) {
				collider.enabled = false;
			}
			else if (isBusy == false && collider.enabled == false) {
				collider.enabled = true;
			}

			foreach (var raycaster in raycasters) {
				// For each raycaster targeting this direction, the direction is removed from the
				// forbidden list and added back only while busy, so it appears there at most once.
				if (raycaster.targetDirections.Find (td => td == direction) == direction) {
					raycaster.forbiddenDirections.RemoveAll (fd => fd == direction);

					if (isBusy) {
						raycaster.forbiddenDirections.Add(direction);
					}
				}
			}
		}
	}

	public bool IsBreakingDirectionIsConstrained {
		get {
			MS_Dragable dragable = tile.dragable;

			if (dragable.legacyDragable != null && dragable.legacyDragable.constraints.Find (c => c.direction == breakingDirection) != null) {
				return true;
			}
			else {
				return false;
			}
		}
	}

	public List<Magnetic> GetNeighbors () {
		List<Magnetic> trail = new List<Magnetic>();

		return GetNeighbors(trail);
	}

	public List<Magnetic> GetNeighbors (List<Magnetic> trail) {
		// This walks the busy mergers on the partner's Magnetic. The trail stops a Magnetic from
		// being visited twice. It requires part to be set.
		var mergers = part.magnetic.mergers.FindAll (m => m.IsBusy == true);

		if (trail.Find (m => m == magnetic)) {
			return trail;
		}
		else {
			trail.Add(magnetic);
			
			foreach (var merger in mergers) {
				trail = merger.GetNeighbors(trail);
			}

			return trail;
		}
	}

	public void UpdateTriggerInfo () {
		otherMerger = null;

		foreach (var merger in mergersInTouch) {
			// The merger is skipped when the other tile is selected or affected, or when this
			// tile's dragable is inactive.
			if (merger.tile._isSelected || merger.tile._isAffected || !tile.dragable.isActive) {
				//do nothing
			}
			else if (merger.type != matchingMergerType) {
				PushAway(merger);
			}
			else {
				MergeWith(merger);
			}
			
		}

		mergersInTouch.Clear();
		collisionCount = 0;
	}

	public void Break () {
		if (!IsBusy) return;
		
		StartCoroutine(CoBreak());
	}

	public Merger GetMatchingMergerInsideCollider () {
		if (otherMerger != null) {
			if (otherMerger.type == matchingMergerType) {
				return otherMerger;
			}
		}

		return null;
	}

	public bool IsFreeForBreaking () {
		// An unpaired merger is free. A paired one is blocked only when both sides hit an
		// unmovable obstacle.
		if (!part) {
			return true;
		}

		if (!IsFreeFromUnmovableObstacles() && !part.IsFreeFromUnmovableObstacles()) {
			return false;
		}

		return true;
	}

	public bool IsFreeFromUnmovableObstacles () {
		// Rays of length 0.25 are cast, starting almost one unit ahead. After each hit, the next
		// ray starts just inside the far bounds of the object hit. A layer 8 hit returns false, a
		// clear ray returns true, and more than 100 hops also return false.
		var dirVectorScaledByTenth = directionVector * 0.1f;
		
		var point = activePoints[0].position + directionVector - dirVectorScaledByTenth;
		var iterationCount = 0;
		var iterationLimit = 100;

		RaycastHit nearestHit;
		float rayLength = 0.25f;
		bool isRaycasting = true;

		Transform lastHitTransform = this.magnetic.transform;

		while (isRaycasting) {
			var hits = Physics.RaycastAll(point, directionVector, rayLength).ToList();
			hits.RemoveAll(h => h.transform == lastHitTransform);

			if (hits.Count == 0) {
				return true;
			}

			nearestHit = hits.OrderBy(h => h.distance).First();

			point = nearestHit.collider.ClosestPointOnBounds (nearestHit.point + directionVector * 10);
			point -= dirVectorScaledByTenth;

			iterationCount += 1;

			var layerNum = nearestHit.transform.gameObject.layer;
			if (layerNum == 8) {
				return false;
			}
			else {
				Debug.DrawRay (point, directionVector * rayLength, Color.green, 5.0f);
				lastHitTransform = nearestHit.transform;
			}

			if (iterationCount > iterationLimit) {
				isRaycasting = false;
			}
		}

		return false;
	}

	/// <summary>
	/// The tile is resolved through the parent's Magnetic on each access.
	/// </summary>
	public Tile tile {
		get {
			return magnetic.GetTile();
		}
	}
}
