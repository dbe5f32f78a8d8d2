/*
 * Controls a puzzle door that turns unlocked and clickable only while none of its BasicTrigger
 * volumes holds a collider. A press then drops it by physics and moves play on to the next level.
 * FixedUpdate re-locks the door and toggles each indicator from its trigger's contents, once 0.5 s
 * have passed since enabling. Open saves progress, starts the fall animation, and tweens the
 * camera from the old level's doorway to the new level. Reset runs when the pool object begins
 * despawning and returns the door to its locked, first-time state.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

using System;

using System.Collections.Generic;

public class Door : MonoBehaviour {

	public Color unlockColor;

	Color initColor;

	/// <summary>
	/// False for the first 0.5 s after each OnEnable, which keeps FixedUpdate from reading triggers
	/// before they settle.
	/// </summary>
	bool trulyActive;

	/// <summary>
	/// Makes the unlock sound and cursor icon happen on the first unlock only, until Reset clears
	/// it.
	/// </summary>
	bool isUnlockedOnce;

	TouchScript.Gestures.Gesture pressGesture;

	public enum DoorType {
		TwoByThree,
		TwoByTwo
	};
	public DoorType doorType;

	public enum Status {
		Locked,
		Unlocked,
		Opening,
		Opened
	};
	public Status status;

	public float unlockTime;

	[HideInInspector]
	public Transform body;

	[HideInInspector]
	public MeshRenderer meshRenderer;

	[HideInInspector]
	public Transform triggerContainer;

	[HideInInspector]
	public Transform indicatorContainer;

	[HideInInspector]
	public List<DoorTrigger> triggers;

	public List<BasicTrigger> triggersB;

	bool isLocked = true;

	[HideInInspector]
	public bool isFree;

	[HideInInspector]
	public Level level;

	public List<BasicIndicator> indicators;

	public GameObject bottomPlane;

	/// <summary>
	/// Once the door is Opening or Opened, the setter ignores writes, so a trigger filling up
	/// cannot re-lock a falling door. Each accepted write moves status to Locked or Unlocked and
	/// fades the color to match.
	/// </summary>
	public bool Locked {
		get {
			return isLocked;
		}
		set {
			if (status == Status.Opening
				|| status == Status.Opened)
				return;

			if (value == false
				&& !isUnlockedOnce) {
                isUnlockedOnce = true;

				if (Shapist.isDefined &&
					Shapist.soundManager != null) {
					SoundManager.Play("door_free");
				}

				// The icon sits 1.1 units above the door's world center and is parented to this
				// door.
				IconManager.Show(IconManager.Type.Cursor, centerPosition + (Vector3.up * 1.1f), transform);
			}

			isLocked = value;

			if (isLocked) {
				status = Status.Locked;
				SetColor(initColor);
			} else {
				status = Status.Unlocked;
				SetColor(unlockColor);
			}
		}
	}

	void OnEnable() {
		StartCoroutine(SetTrulyActiveAfterSec(0.5f));
	}

	IEnumerator SetTrulyActiveAfterSec(float time) {
		trulyActive = false;

		yield return new WaitForSeconds(time);

		trulyActive = true;
	}

	void Start() {
		meshRenderer = body.GetComponent<MeshRenderer>();
		initColor = meshRenderer.material.color;

		if (triggerContainer != null) {
			triggersB = triggerContainer.GetComponentsInChildren<BasicTrigger>().ToList ();
		}

		indicators = indicatorContainer.GetComponentsInChildren<BasicIndicator> ().ToList ();

		Stool.PoolObject poolObject = GetComponent<Stool.PoolObject>();
		if (poolObject != null) {
			poolObject.stateChanged += OnPoolObjectStateChange;
		}

		pressGesture = GetComponent<TouchScript.Gestures.PressGesture>();
		pressGesture.StateChanged += OnPressHandler;
    }

	/// <summary>
	/// Only a released press counts, and only while the game runs and the door is Unlocked.
	/// </summary>
	void OnPressHandler(object sender, TouchScript.Gestures.GestureStateChangeEventArgs e) {
		if (e.State == TouchScript.Gestures.Gesture.GestureState.Ended) {
			if (Shapist.status != Shapist.Status.Running)
				return;

			if (status != Status.Unlocked)
				return;

			if (!isLocked) {
				// Open starts the coroutine at once, and AnimateOpeningCo sets status to Opening
				// before its first yield. So writing the field directly below also leaves later
				// setter calls ignored.
				Open(Vector3.zero);
				isLocked = true;
			}
		}
	}

	void OnPoolObjectStateChange(object sender, Stool.PoolObjectStateChangeEventArgs e) {
		switch (e.state) {
		case Stool.PoolObject.SpawnState.BeganDespawning:
			Reset();
			break;
		}
	}

	void Update() {
		// While the level is inactive, every DoorTrigger is switched off and its matching
		// indicator shown, pairing the two lists by index.
		if (level && level.status == Level.Status.Inactive) {
			for (int i = 0; i < triggers.Count; i++) {
				triggers[i].isActive = false;
				indicators[i].SetActive (true);
			}
		}
	}

	void FixedUpdate() {
		if (level && level.status != Level.Status.Active)
			return;

		if(!trulyActive)
			return;

		// The door is free only when no trigger in triggersB reports any collider.
		bool _isFree = triggersB.Find(t => t.colliders.Count != 0) == null;

		if (!_isFree) {
			isFree = false;

			if (!Locked) {
				Locked = true;
			}
		} else {
			isFree = true;
		}

		// Indicators pair with triggersB by index: an empty trigger shows its indicator, an
		// occupied one hides it.
		for (int i = 0; i < triggersB.Count; i++) {
			if (triggersB[i].colliders.Count == 0) {
				indicators[i].SetActive(true);
			} else {
				indicators[i].SetActive (false);
			}
		}
	}

	void Reset() {
		rigidbody.isKinematic = true;
		level = null;
		// Status is set before Locked because the setter returns early while Opening or Opened,
		// and a despawning door may be in either state.
		status = Status.Locked;
		Locked = true;
        isUnlockedOnce = false;
		meshRenderer.material.color = initColor;
	
		if (bottomPlane != null) {
			bottomPlane.gameObject.SetActive(true);
		}
	}

	public void Open() {
		StartCoroutine (OpenCo ());
	}

	public void Open(Vector3 hitPosition) {
		StartCoroutine (OpenCo (hitPosition));
	}

	/// <summary>
	/// Opens as though hit from the door's own downward direction.
	/// </summary>
	IEnumerator OpenCo() {
		StartCoroutine (OpenCo (-transform.up));
		yield return 0;
	}

	IEnumerator OpenCo(Vector3 hitPosition) {
        level.SaveProgress();

		if (Shapist.isDefined &&
			Shapist.soundManager != null) {
			SoundManager.Play("door_open");
		}

		if (level != null && level.doorwayWhoosh != null) {
			level.doorwayWhoosh.enabled = true;
		}

		StartCoroutine (AnimateOpeningCo(hitPosition));

        World.Instance.cameraPerspectiveOn = true;

        yield return new WaitForSeconds(0.1f);

		if (bottomPlane != null) {
			bottomPlane.gameObject.SetActive(false);
		}

		// The departing level is reparented to its chapter and its doorway center moved to y = 200
		// before NextLevel changes currentLevel.
		Shapist.levelManager.currentLevel.transform.parent = Shapist.levelManager.currentLevel.chapter.transform;
		Shapist.levelManager.currentLevel.doorwayCenterPosition = new Vector3(0, 200.0f, 0);
		Shapist.cameraController.transform.position = Shapist.levelManager.currentLevel.cameraCenterPosition;

        Chapter prevChapter = Shapist.levelManager.currentChapter;

        // In the trial build, the last free level leads to the purchase path instead of the next
        // level, and none of the camera travel below runs.
        if (Shapist.levelManager.lastLevelForTrial == level
            && !Shapist.progression.fullGameIsBought) {
            
			Shapist.levelManager.GoFromTheLastFreeLevel();
        } else {
            Shapist.levelManager.NextLevel();

            // When the new current level is the final one in the list and is a TreatLevel, its
            // treat is flagged as opened on construction.
            if (Shapist.levelManager.levels[Shapist.levelManager.levels.Count - 1] == Shapist.levelManager.currentLevel) {
                TreatLevel treatLevel = Shapist.levelManager.currentLevel as TreatLevel;
                if (treatLevel != null) {
                    treatLevel.isTreatOpenedOnConstruction = true;
                }
            }

            Level nextLevel = Shapist.levelManager.currentLevel;
			nextLevel.transform.parent = Shapist.levelManager.activeLevelZone;
			nextLevel.centerPosition = Vector3.zero;

			if (DebrisManager.isDefined
				&& Shapist.levelManager.levels[Shapist.levelManager.levels.Count - 1] != Shapist.levelManager.currentLevel
				) {
			
				// The cloud is centered on this door's doorway in x and z, 100 units above the
				// next level's height.
				Vector3 debrisCenterPosition = new Vector3(
					level.doorwayCenterPosition.x,
					nextLevel.centerPosition.y,
					level.doorwayCenterPosition.z)
					+ Vector3.up * 100.0f;

				DebrisCloud cloud = DebrisManager.GetRandomCloud();
				cloud.Construct(debrisCenterPosition);
			}

			Hashtable hash = new Hashtable();
			float animTime = 0.7f;

			// The camera first takes 0.7 s to reach the previous level's doorway. The same
			// hashtable is then cleared and reused for the second tween.
			LeanTween.move(Shapist.cameraController.gameObject, Shapist.levelManager.prevLevel.cameraDoorwayPosition, animTime, hash);
			hash.Clear ();

			float cameraTravelToLevelDuration = 4f;

			// Leaving the last level of a chapter doubles the travel time from 4 s to 8 s.
			if (Shapist.levelManager.prevLevel != null &&
				prevChapter.levels [prevChapter.levels.Count - 1] == Shapist.levelManager.prevLevel) 
			{
				if (Shapist.levelManager.currentChapter.avatar != null) {
					Shapist.levelManager.currentChapter.avatar.SetNearLevelAsPlanet (Shapist.levelManager.currentLevel);
				}

				cameraTravelToLevelDuration = 8f;
			}

			if (Shapist.levelManager.prevLevel != null) {
				// The old level is torn down 3 s after the camera should arrive: 7 s normally, or
				// 11 s at a chapter change.
				Shapist.levelManager.prevLevel.DeconstructInSec (cameraTravelToLevelDuration + 3f);
			}

			yield return new WaitForSeconds (animTime);

			hash.Add ("ease", LeanTweenType.easeInOutExpo);
			LeanTween.move(Shapist.cameraController.gameObject, Shapist.levelManager.currentLevel.cameraCenterPosition, cameraTravelToLevelDuration, hash);
			yield return new WaitForSeconds(cameraTravelToLevelDuration);

            if (DebrisManager.isDefined) {
                DebrisManager.DeconstructAll();
            }
        }
    }

	/// <summary>
	/// A 15-unit downward impulse, then 0.5 s later a small forward push and spin, with the door
	/// deactivated 10 s after that.
	/// </summary>
	IEnumerator AnimateOpeningCo(Vector3 hitPosition) {
		hitPosition = transform.InverseTransformPoint (hitPosition);
		hitPosition = hitPosition.normalized + (-transform.up);

		status = Status.Opening;
		rigidbody.isKinematic = false;

		rigidbody.AddForce (Vector3.down * 15.0f, ForceMode.Impulse);
		yield return new WaitForSeconds (0.5f);

		rigidbody.AddForce (Vector3.forward * 2.0f, ForceMode.Impulse);
		rigidbody.AddTorque (Vector3.forward * 1.0f, ForceMode.Impulse);

		status = Status.Opened;

		yield return new WaitForSeconds (10.0f);

		gameObject.SetActive (false);
	}

	IEnumerator ChangeColorToCo(Color color) {
		float t = 0f;
		Color lastColor = meshRenderer.material.color;
		while(t < 1) {
			// The fade takes about a third of a second. At 60 fps t grows by about 0.05 per step,
			// so it reaches 1 after about 20 frames.
			t += Time.deltaTime * 3f;
			Color currentColor = Color.Lerp(lastColor, color, t);
			meshRenderer.material.color = currentColor;
			yield return new WaitForSeconds(Time.deltaTime);
		}

		// Sets the exact target color, since t can pass 1 on the last step.
		meshRenderer.material.color = color;
		yield return 0;
	}

	void SetColor(Color color) {
		// Coroutines cannot start on an inactive object, so an inactive door gets the color at
		// once.
		if (gameObject.activeInHierarchy) {
			StartCoroutine (ChangeColorToCo (color));
		} else {
			meshRenderer.material.color = color;
		}
	}

	public Vector3 centerPosition {
		get {
			// The local center is half the footprint: (1, 0, 1.5) for a 2×3 door and (1, 0, 1) for
			// a 2×2 door, then converted to world space.
			float c = doorType == DoorType.TwoByThree ? (3f / 2f) : (2f / 2f);
			return transform.TransformPoint(new Vector3(2f / 2f, 0f, c));
		}
	}
}
