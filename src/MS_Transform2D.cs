using UnityEngine;
using TouchScript.Gestures;
using TouchScript.Gestures.Simple;

/// <summary>
/// Drags its object in the ground plane by a pan gesture. Clearing isDragging drops the drag until
/// the next pan begins.
/// </summary>
public class MS_Transform2D : MonoBehaviour {
	public bool isDragging;
	PanGesture panGesture;

	void OnEnable() {
		panGesture = GetComponent<PanGesture>();
		if (panGesture == null) {
			panGesture = gameObject.AddComponent<PanGesture>();
		}
		panGesture.StateChanged += OnPanHandler;
	}

	void OnDisable() {
		panGesture.StateChanged -= OnPanHandler;
	}

	void OnPanHandler(object sender, GestureStateChangeEventArgs e) {
		switch (e.State) {
			case Gesture.GestureState.Began:
				isDragging = true;
				goto case Gesture.GestureState.Changed;
			case Gesture.GestureState.Changed:
				if (isDragging) {
					Vector3 delta = ((SimplePanGesture)sender).WorldDeltaPosition;
					transform.position += new Vector3(delta.x, 0, delta.z);
				}
				break;
			case Gesture.GestureState.Ended:
				isDragging = false;
				break;
		}
	}
}
