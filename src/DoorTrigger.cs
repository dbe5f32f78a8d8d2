/*
 * Samples trigger overlaps in fixed time windows to report whether the volume is free. While
 * active, OnTriggerStay records each distinct collider that is not filtered out by name, tag or
 * layer; a coroutine started in OnEnable then turns the count into isFree every updateTime seconds
 * and clears the list for the next window. The isActive property switches the attached collider on
 * or off and, when it turns off, discards whatever was collected; nothing is counted until it is
 * set true.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DoorTrigger : MonoBehaviour {
    public List<string> ignoreNamesOrTags = new List<string>();
    public LayerMask ignoringMask;
    public float updateTime = 0.1f;
    public List<Collider> colliders = new List<Collider>();
    public bool isFree = false;
    public int collisionCount = 0;

    private bool _isActive = false;
    private Collider colliderCached;

    void Start() {
        colliderCached = collider;
        if (colliderCached == null) {
            Debug.LogError(this + ". Couldn't find a collider in a basicTrigger. Add some collider to the basicTrigger before starting a game.");
        }
    }

    void OnEnable() {
        StartCoroutine(UpdateStatus());
    }

    /// <summary>
    /// Runs for as long as the component stays enabled. When inactive, the loop skips the update,
    /// so isFree keeps its last value.
    /// </summary>
    IEnumerator UpdateStatus() {
        while (true) {
            if (_isActive) {
                if (collisionCount >= 1) {
                    isFree = false;
                } else {
                    isFree = true;
                }
                // Clearing here means colliders and collisionCount only cover the current window,
                // and other scripts reading the list see it emptied every updateTime.
                colliders.Clear();
                collisionCount = 0;
            }
            yield return new WaitForSeconds(updateTime);
        }
    }
	
	void OnTriggerStay(Collider other) {
        if (!_isActive) {
            return;
        }
        // Find returns null when the collider is absent, so each collider is counted at most once
        // per window even though OnTriggerStay fires every physics step.
        if (colliders.Find(c => c == other)) { // Does the list already have this collider?
            return;
        }
        foreach (string name in ignoreNamesOrTags) {
            if (other.gameObject.name == name || other.gameObject.tag == name) {
                return;
            }
        }
        // Example: for an object on layer 9 the bit is 1 << 9 = 512, so the collider is ignored if
        // bit 9 is set in ignoringMask.
        int layerMask = ignoringMask.value & (1 << other.gameObject.layer);
        if (layerMask != 0) {
            return;
        }
        colliders.Add(other);
        collisionCount++;
	}

    public bool isActive {
        get {
            return _isActive;
        }
        set {
            // Setting the same value again returns early, so the collected data is not cleared.
            if (value == _isActive) {
                return;
            }
            collider.enabled = value;
            _isActive = value;
            if (!_isActive) {
                colliders.Clear();
                collisionCount = 0;
            }
        }
    }
}
