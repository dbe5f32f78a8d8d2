/*
 * Slides an indicator from min toward max as the paired or matching connector comes closer. The
 * fraction is 1 minus the distance, floored at 0, so a gap of 0.25 gives 75% of the way. The
 * indicator eases there at 5 × deltaTime per frame.
 */
using UnityEngine;

[RequireComponent(typeof(ModificationPoint))]
public class MergerIndicator : MonoBehaviour {

	Vector3 localMinPosition;
	Vector3 localMaxPosition;
	float currentDistanceToMerger;

	public Merger merger;
	public Transform min;
	public Transform max;

	private float maxDistanceFromMerger = 1f;
	
	private void Start () {
		transform.position = min.position;
	}

	private void Update () {
		Merger oppositeMerger = merger.part;
		oppositeMerger = oppositeMerger == null ? merger.GetMatchingMergerInsideCollider() : oppositeMerger;

		Vector3 nextIndicatorPosition = Vector3.zero;
		float lerpValue = 0.0f;

		if (oppositeMerger != null) {

			currentDistanceToMerger = Vector3.Distance(merger.activePoints[0].transform.position, oppositeMerger.activePoints[0].transform.position);
			lerpValue = 1f - (currentDistanceToMerger / maxDistanceFromMerger);
			lerpValue = lerpValue < 0f ? 0f : lerpValue;
		} else {
			lerpValue = 0.0f;
		}

		nextIndicatorPosition = min.position + (max.position - min.position) * lerpValue;
		transform.position = Vector3.Lerp(transform.position, nextIndicatorPosition, 5f * Time.deltaTime);
	}
}
