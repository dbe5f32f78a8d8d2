using UnityEngine;

/// <summary>
/// Switches the camera on its object between perspective and orthographic projection. Levels
/// take their camera height from orthographicSize.
/// </summary>
public class PerspectiveSwitcher : MonoBehaviour {
	public float orthographicSize = 5f;

	bool isInitialized;
	Camera switchedCamera;

	public void Initialize() {
		if (isInitialized) {
			return;
		}
		isInitialized = true;
		switchedCamera = GetComponent<Camera>();
		switchedCamera.orthographicSize = orthographicSize;
	}

	public bool isPerspectiveOn {
		get {
			Initialize();
			return !switchedCamera.orthographic;
		}
		set {
			Initialize();
			switchedCamera.orthographic = !value;
		}
	}
}
