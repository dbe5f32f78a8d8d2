using System.Collections;
using UnityEngine;

/// <summary>
/// A button held in a corner of the menu camera's view (the menu parents it to that camera).
/// Install puts it there after appearsAfterTime with its animation; Uninstall parks it out of
/// sight again. isSet is true from Install on, so the menu asks only once.
/// </summary>
public class FloatingButton : MonoBehaviour {
	public enum TypeOfPosition {
		TopLeft,
		TopRight,
		BottomRight
	}
	public enum TypeOfAnimation {
		Scale,
		Fade
	}
	/// <summary>
	/// The button's scale, and how far its centre stays from the view's edges.
	/// </summary>
	public float size = 1f;
	public TypeOfAnimation typeOfAnimation;
	public float appearsAfterTime;
	public float distanceFromCamera = 10f;
	public float animationTime = 0.25f;

	public bool isSet { get; private set; }

	// Each Install counts up, so an appearance still waiting from an earlier one is dropped.
	int installCount;

	public void Install(TypeOfPosition position) {
		isSet = true;
		installCount++;
		StartCoroutine(InstallCo(position, installCount));
	}

	public void Uninstall() {
		isSet = false;
		installCount++;
		LeanTween.cancel(gameObject);
		transform.position = new Vector3(999f, 999f, 999f);
	}

	IEnumerator InstallCo(TypeOfPosition position, int installIndex) {
		yield return new WaitForSeconds(appearsAfterTime);
		if (installIndex != installCount) {
			yield break;
		}
		Camera menuCamera = Shapist.menu.menuCamera;
		float halfHeight = menuCamera.orthographic
			? menuCamera.orthographicSize
			: distanceFromCamera * Mathf.Tan(menuCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
		float x = halfHeight * menuCamera.aspect - size;
		float y = halfHeight - size;
		if (position == TypeOfPosition.TopLeft) {
			x = -x;
		}
		if (position == TypeOfPosition.BottomRight) {
			y = -y;
		}
		transform.localPosition = new Vector3(x, y, distanceFromCamera);
		transform.localRotation = Quaternion.identity;

		LeanTween.cancel(gameObject);
		if (typeOfAnimation == TypeOfAnimation.Fade) {
			transform.localScale = Vector3.one * size;
			foreach (Renderer buttonRenderer in GetComponentsInChildren<Renderer>()) {
				Color color = buttonRenderer.material.color;
				color.a = 0f;
				buttonRenderer.material.color = color;
				LeanTween.alpha(buttonRenderer.gameObject, 1f, animationTime);
			}
		} else {
			transform.localScale = Vector3.zero;
			Hashtable hash = new Hashtable();
			hash.Add("ease", LeanTweenType.easeOutExpo);
			LeanTween.scale(gameObject, Vector3.one * size, animationTime, hash);
		}
	}
}
