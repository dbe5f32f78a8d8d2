/*
 * Rotates the cake between initialRotation and finalRotation over two seconds, cancelling any
 * running tween first. Show and Hide ignore a repeat call for the state they are already in.
 */
using UnityEngine;
using System.Collections;

public class TreatCake : Treat
{	
	#region Fields
	
	public Vector3 finalRotation = new Vector3(-90, 0, 0);
	public Vector3 initialRotation = new Vector3(90, 0, 0);
	
	#endregion
	
	#region Methods
	
	public override void Show()
	{
		if (isShown == true) {
			return;
		}	
		isShown = true;
		
		var options = new System.Collections.Hashtable();
		options.Add("ease", LeanTweenType.easeOutQuad);
		
		LeanTween.cancel(gameObject);
		LeanTween.rotate(gameObject, finalRotation, 2, options);
	}
	
	public override void Hide()
	{
		if (isShown == false) {
			return;
		}	
		isShown = false;
		
		var options = new System.Collections.Hashtable();
		options.Add("ease", LeanTweenType.easeInOutSine);
		
		LeanTween.cancel(gameObject);
		LeanTween.rotate(gameObject, initialRotation, 2, options);
	}
	
	#endregion
	
	#region MonoBehaviour
	
	private void Start()
	{
	}
	
	// Update is called once per frame
	private void Update()
	{
	}
	
	#endregion
	
	public override void Install()
	{
		// Snaps to the initial rotation and leaves isShown unchanged.
		transform.eulerAngles = initialRotation; 
	}

	public override void Uninstall()
	{
		// Setting isShown to null lets the next Show or Hide run whatever the previous state was.
		isShown = null;
		transform.eulerAngles = initialRotation; 
	}
	
}
