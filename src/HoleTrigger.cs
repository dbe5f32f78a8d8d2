/*
 * Counts overlapping colliders, except objects named Door or Merger, and on each FixedUpdate sets
 * isFree to whether none were counted, then resets the count.
 */
using UnityEngine;

public class HoleTrigger : MonoBehaviour {
    public bool isFree = false;
    private int collisionCount = 0;

    void FixedUpdate() {
        if (collisionCount == 0) {
            isFree = true;
        } else {
            isFree = false;
        }
        collisionCount = 0;
    }

    void OnTriggerStay(Collider other) {
        if (other.gameObject.name == "Door" || other.gameObject.name == "Merger") {
            return;
        }
        collisionCount++;
    }
}
