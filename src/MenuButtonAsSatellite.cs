/*
 * Slides a menu button into place and out again, turning it active while it is shown and inactive
 * after it hides. The rest position is cached in Awake. Show starts from that position plus
 * shiftWhenHiddenLocal, and hiding moves the button to twice the shift.
 */
using UnityEngine;
using System.Collections;

public class MenuButtonAsSatellite : MenuButton
{	

	public Vector3 shiftWhenHiddenLocal = new Vector3(0, 0, -5);
	
	
	/// <summary>
	/// Null before the first call, so either Show or Hide can run first.
	/// </summary>
	private bool? isShown = null;
	
	
	private Vector3 positionWhenShownLocal;
	private Vector3 positionWhenHiddenLocal;
	
	private void Awake()
	{
		// cache positionWhenShown
		positionWhenShownLocal = transform.localPosition;
	}
	
	public void Show()
	{
		if (isShown == true) {
			return;
		}	
		isShown = true;
		
		gameObject.SetActive(true);
		
		LeanTween.cancel(gameObject);
		
		transform.localPosition = positionWhenShownLocal + shiftWhenHiddenLocal;
		
		var options = new System.Collections.Hashtable();
		options.Add("ease", LeanTweenType.easeOutQuad);
		LeanTween.moveLocal(gameObject, positionWhenShownLocal, 1, options);
	}
	
	public void Hide()
	{
		if (!gameObject.activeSelf
			|| isShown == false)
		{
			return;
		}	
		
		
		
		StartCoroutine(HideCo());
	}
	
	private IEnumerator HideCo() {
		if (isShown == false) {
			yield break;
		}	
		isShown = false;
		
		LeanTween.cancel(gameObject);
		
		var options = new System.Collections.Hashtable();
		options.Add("ease", LeanTweenType.easeOutQuad);
		LeanTween.moveLocal(gameObject, positionWhenShownLocal + shiftWhenHiddenLocal * 2f,
										1, options);
		
		yield return new WaitForSeconds(1);
		
		// A Show during the one-second wait sets isShown to true, so the button stays active.
		if (isShown == null || isShown == true) {
			yield break;
		}	
		
		LeanTween.cancel(gameObject);
		
		gameObject.SetActive(false);
	}
}
