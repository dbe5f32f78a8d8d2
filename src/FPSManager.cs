using UnityEngine;

/// <summary>
/// Holds the physics step: a fixed frame rate sets Time.fixedDeltaTime to one over that rate,
/// unless the fixed rate is turned off, which gives back the step the engine had.
/// </summary>
public class FPSManager : MonoBehaviour {
	public bool isShowingFpsCounter;
	public bool isShowingPhysicsSettings;

	float _fixedFrameRate;
	bool _fixedFramerateIsOff;
	float defaultFixedDeltaTime;

	public float fixedFrameRate {
		get { return _fixedFrameRate; }
		set {
			_fixedFrameRate = value;
			ApplyFixedFrameRate();
		}
	}

	public bool fixedFramerateIsOff {
		get { return _fixedFramerateIsOff; }
		set {
			_fixedFramerateIsOff = value;
			ApplyFixedFrameRate();
		}
	}

	void ApplyFixedFrameRate() {
		// The engine's own step is kept the first time, before it is ever changed here.
		if (defaultFixedDeltaTime == 0f) {
			defaultFixedDeltaTime = Time.fixedDeltaTime;
		}
		if (!_fixedFramerateIsOff && _fixedFrameRate > 0f) {
			Time.fixedDeltaTime = 1f / _fixedFrameRate;
		} else {
			Time.fixedDeltaTime = defaultFixedDeltaTime;
		}
	}
}
