/*
 * Fades an indicator's materials to fully opaque or fully transparent, either with a LeanTween
 * alpha tween over a duration or at once when the duration is zero or less. It remembers the last
 * requested state, so asking again for the state it is already in does nothing.
 */
using UnityEngine;
using System.Collections;

public class BasicIndicator : MonoBehaviour
{
	public float switchingTime = 0.5f;
	private Status status;
	private int tweenId;

	private enum Status
	{
		On,
		Off,
		Switching
	}

	// Use this for initialization
	void Start ()
	{
		status = Status.On;
	}

	public void SetActive (bool value)
	{
		SetActive(value, switchingTime);
	}

	public void SetActive (bool value, float duration)
	{
		if ((value == true && status == Status.On) || (value == false && status == Status.Off)) {
			return;
		}
		float alpha = (value) ? 1 : 0;
		Hashtable hash = new Hashtable();
		// Cancels any earlier fade first, so an unfinished tween does not keep pushing the alpha
		// against the new target.
		LeanTween.cancel (gameObject, tweenId);
		if (duration > 0) {
			tweenId = LeanTween.alpha (gameObject, alpha, duration, hash);
		}
		else {
			foreach (Material mat in renderer.materials) {
				mat.color = new Color (mat.color.r, mat.color.g, mat.color.b, alpha);
			}
		}
		status = Status.Switching;
		if (value) {
			status = Status.On;
		}
		else {
			status = Status.Off;	
		}
	}
}
