/*
 * Plays a sound when a receiver crosses into the object's box, in one of two modes. In trigger
 * mode, entering collisions from receivers play it. In position mode, Update checks each
 * receiver's position against the box bounds every frame. It plays the sound once on entry and
 * forgets the receiver on exit, so it can play again on the next entry.
 */
using UnityEngine;
using System.Collections.Generic;
using Object = UnityEngine.Object;

[RequireComponent(typeof(BoxCollider))]
public class Whoosh : MonoBehaviour {
	public string soundName;
	public bool isCheckingByPositionOnly;
	
	[System.NonSerialized] private BoxCollider boxCollider;
	
	public List<Transform> receivers = new List<Transform>();
	private List<Transform> recieversThatAreWhooshing = new List<Transform>();
	
	void Start () {		
		boxCollider = GetComponent<BoxCollider>();
		boxCollider.isTrigger = true;
		// The main camera is always added as a receiver, alongside any set in the inspector.
		receivers.Add(Camera.main.transform);
	}
	
	void Update () {
		if (!isCheckingByPositionOnly) return;

		for (int i=0; i<receivers.Count; i++) {
			Transform receiver = receivers[i];
			if (receiver == null) continue;
			bool isItIn = boxCollider.bounds.Contains(receiver.position);
			// A receiver outside the box can be skipped when nobody is remembered, since there is
			// nothing to remove.
			if (!isItIn && recieversThatAreWhooshing.Count == 0) continue;
			bool isItInMemory = recieversThatAreWhooshing.Find(r => r == receiver) != null;
			if (isItIn && !isItInMemory) {
				SoundManager.Play(soundName);
				recieversThatAreWhooshing.Add(receiver);
			} else if (!isItIn && isItInMemory) {
				recieversThatAreWhooshing.Remove(receiver);
			}
		}
	}
	
	public void OnTriggerEnter(Collider other) {
		if (isCheckingByPositionOnly) return;
		if (receivers.Find(g => g == other.transform) != null) {
			SoundManager.Play(soundName);
		}
	}
}
