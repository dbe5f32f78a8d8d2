/*
 * Base for tappable menu text. It connects its TapGesture to the virtual OnTapHandler only while
 * enabled, and fades its child renderer whenever isActive changes. Subclasses override
 * OnTapHandler and use isActive to show that an action is in progress.
 */
using UnityEngine;
using System;
using TouchScript.Gestures;

[RequireComponent(typeof(TapGesture))]
public class MenuTextButton : MonoBehaviour
{
    // states
    protected bool _isActive = false;
    private bool turnedOff = false;

	private float _alpha = 1.0f;

    void Update()
    {
        if (!Shapist.connectionIsOn && !turnedOff)
        {
            alpha = 0.5f;
        }
        else if (Shapist.connectionIsOn && turnedOff)
        {
            alpha = 1.0f;
        }
    }

	float alpha
	{
		get { return _alpha; }
		set
		{
			if (_alpha == value) return;
		}
	}

    void OnEnable()
    {
        if (GetComponent<TapGesture>() != null)
        {
            GetComponent<TapGesture>().Tapped += OnTapHandler;
        }
    }

    void OnDisable()
    {
        if (GetComponent<TapGesture>() != null)
        {
            GetComponent<TapGesture>().Tapped -= OnTapHandler;
        }
    }

    protected virtual void OnTapHandler(object sender, EventArgs e)
    {

    }

    public bool isActive
    {
        get
        { 
            return _isActive; 
        }
        set
        {
            // Setting the same value again returns early, so no tween restarts.
            if (value == _isActive)
                return;

            _isActive = value;

            GameObject rendererObject = GetComponentInChildren<Renderer>().gameObject;
            // Active dims to 80% of alpha and inactive returns to alpha. For example, with alpha 1
            // the renderer tweens to 0.8 over 0.25 seconds.
            float toAlphaValue = _isActive ? 0.8f * alpha : 1.0f * alpha;
            // Cancelling first stops an earlier fade on the same object from running alongside the
            // new one.
            LeanTween.cancel(rendererObject);
            LeanTween.alpha(rendererObject, toAlphaValue, 0.25f);
        }
    }
}
