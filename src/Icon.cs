using System.Collections;
using Stool;
using UnityEngine;

/// <summary>
/// An icon shown at a point: it grows in, stays for showingTime, fades out and goes back to its
/// pool, or is destroyed when it has none.
/// </summary>
public class Icon : MonoBehaviour {
	public float showingTime = 1f;

	protected bool isInitialized;
	protected Transform iconTransformCached;
	protected Renderer iconMesh;
	protected PoolObject poolObject;

	Vector3 iconScale;

	/// <summary>
	/// The icon's picture is the first renderer in it; that object is what grows and fades.
	/// </summary>
	public virtual void Initialize() {
		isInitialized = true;
		poolObject = GetComponent<PoolObject>();
		iconMesh = GetComponentInChildren<Renderer>();
		iconTransformCached = iconMesh.transform;
		iconScale = iconTransformCached.localScale;
	}

	public void Play(Vector3 position, Transform parent) {
		if (!isInitialized) {
			Initialize();
		}
		if (parent != null) {
			transform.parent = parent;
		}
		transform.position = position;
		StartCoroutine(PlayCo());
	}

	IEnumerator PlayCo() {
		LeanTween.cancel(iconTransformCached.gameObject);
		iconTransformCached.localScale = Vector3.zero;
		Color color = iconMesh.material.color;
		color.a = 1f;
		iconMesh.material.color = color;

		Hashtable hash = new Hashtable();
		hash.Add("ease", LeanTweenType.easeOutExpo);
		LeanTween.scale(iconTransformCached.gameObject, iconScale, 0.25f, hash);
		yield return new WaitForSeconds(showingTime);

		LeanTween.alpha(iconTransformCached.gameObject, 0f, 0.5f);
		yield return new WaitForSeconds(0.5f);

		if (poolObject != null) {
			poolObject.isSpawned = false;
		} else {
			Destroy(gameObject);
		}
	}
}
