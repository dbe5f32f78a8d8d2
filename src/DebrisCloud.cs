using System.Collections;
using UnityEngine;

/// <summary>
/// A cloud of debris pieces (its children). Construct builds it at a point, growing it to its own
/// size; Deconstruct takes it down again.
/// </summary>
public class DebrisCloud : MonoBehaviour {
	public float constructTime = 1f;

	bool isInitialized;
	Vector3 cloudScale;

	public void Construct(Vector3 position) {
		Construct(position, transform.parent);
	}

	public void Construct(Vector3 position, Transform parent) {
		if (!isInitialized) {
			isInitialized = true;
			cloudScale = transform.localScale;
		}
		transform.parent = parent;
		transform.position = position;
		gameObject.SetActive(true);
		LeanTween.cancel(gameObject);
		transform.localScale = Vector3.zero;
		Hashtable hash = new Hashtable();
		hash.Add("ease", LeanTweenType.easeOutExpo);
		LeanTween.scale(gameObject, cloudScale, constructTime, hash);
	}

	public void Deconstruct() {
		LeanTween.cancel(gameObject);
		gameObject.SetActive(false);
	}
}
