using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The game camera's rig. While Busy it hands the current level over to play: once the camera
/// has arrived at that level's camera point (after the intro flight, the door flight or the menu
/// closing) the level is made ready and Active. It stays Busy for the next level; Free (the game
/// closing) leaves levels alone.
/// </summary>
public class CameraController : MonoBehaviour {
	public enum Status {
		Busy,
		Free
	}
	public Status status = Status.Free;
	public bool followDoorwayPosition;
	public float rotationTime = 1f;

	// Closer than this to the camera point counts as arrived.
	const float arrivalDistance = 0.01f;

	Camera cameraCached;
	PerspectiveSwitcher perspectiveSwitcherCached;
	BoxCollider visibleAreaCached;

	public new Camera camera {
		get {
			if (cameraCached == null) {
				cameraCached = GetComponentInChildren<Camera>(true);
			}
			return cameraCached;
		}
	}

	public PerspectiveSwitcher perspectiveSwitcher {
		get {
			if (perspectiveSwitcherCached == null) {
				perspectiveSwitcherCached = camera.GetComponent<PerspectiveSwitcher>();
				if (perspectiveSwitcherCached == null) {
					perspectiveSwitcherCached = camera.gameObject.AddComponent<PerspectiveSwitcher>();
				}
			}
			return perspectiveSwitcherCached;
		}
	}

	/// <summary>
	/// A trigger box on a child of the camera, so it moves and turns with it; its size is in the
	/// camera's axes (across, up the view, depth).
	/// </summary>
	public BoxCollider visibleArea {
		get {
			if (visibleAreaCached == null) {
				visibleAreaCached = HComponent.Create<BoxCollider>("visibleArea");
				visibleAreaCached.transform.parent = camera.transform;
				visibleAreaCached.transform.localPosition = Vector3.zero;
				visibleAreaCached.transform.localRotation = Quaternion.identity;
				visibleAreaCached.isTrigger = true;
				visibleAreaCached.size = new Vector3(50f, 50f, 300f);
			}
			return visibleAreaCached;
		}
	}

	void Update() {
		if (status != Status.Busy || Shapist.menu.status != Menu.Status.Closed) {
			return;
		}
		Level level = Shapist.levelManager.currentLevel;
		if (level == null || level.status != Level.Status.Inactive) {
			return;
		}
		if (Vector3.Distance(transform.position, level.cameraCenterPosition) > arrivalDistance) {
			return;
		}
		// The flight is over: what is left of its tween is dropped, and the level is put in the
		// play zone at the origin with the camera over it, then played in orthographic view.
		LeanTween.cancel(gameObject);
		level.SetAsReadyForPlaying();
		level.status = Level.Status.Active;
		perspectiveSwitcher.isPerspectiveOn = false;
	}

	/// <summary>
	/// One full turn of the camera around the current level's vertical axis in rotationTime;
	/// onMiddle runs at half a turn and onEnd when the camera is back where it began.
	/// </summary>
	public void RotateCameraAroundLevel(Action onMiddle, Action onEnd) {
		StartCoroutine(RotateCameraAroundLevelCo(onMiddle, onEnd));
	}

	IEnumerator RotateCameraAroundLevelCo(Action onMiddle, Action onEnd) {
		Vector3 pivot = Shapist.levelManager.currentLevel.centerPosition;
		Vector3 initPosition = transform.position;
		Quaternion initRotation = transform.rotation;
		bool isMiddlePassed = false;
		float t = 0f;
		while (t < 1f) {
			yield return null;
			t = Mathf.Min(t + Time.deltaTime / rotationTime, 1f);
			Quaternion turn = Quaternion.AngleAxis(360f * t, Vector3.up);
			transform.position = pivot + turn * (initPosition - pivot);
			transform.rotation = turn * initRotation;
			if (!isMiddlePassed && t >= 0.5f) {
				isMiddlePassed = true;
				onMiddle();
			}
		}
		transform.position = initPosition;
		transform.rotation = initRotation;
		onEnd();
	}

	/// <summary>
	/// Half the view's width at the given distance in front of the camera.
	/// </summary>
	public float GetDistanceFromCenterToHorizontalEdge(float distance) {
		return GetDistanceFromCenterToVerticalEdge(distance) * camera.aspect;
	}

	/// <summary>
	/// Half the view's height at the given distance, from the vertical field of view.
	/// </summary>
	public float GetDistanceFromCenterToVerticalEdge(float distance) {
		return distance * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
	}
}
