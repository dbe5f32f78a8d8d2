/*
 * Opens the menu on tap, subscribing to the object's TapGesture only while enabled. Taps are
 * ignored unless Shapist is Running and, when a level is current, that level is Active.
 */
using TouchScript.Gestures;
using UnityEngine;
using System;

public class MenuButton : MonoBehaviour
{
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

    void OnTapHandler(object sender, EventArgs e)
    {
        if (Shapist.status != Shapist.Status.Running)
            return;

        if (Shapist.levelManager.currentLevel && Shapist.levelManager.currentLevel.status != Level.Status.Active)
            return;

        Shapist.menu.Open();
    }

}
