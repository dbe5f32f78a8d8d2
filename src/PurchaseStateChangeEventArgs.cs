/*
 * Event arguments carrying a GameObject named button, assigned by the constructor.
 */
using System;

using UnityEngine;

public class PurchaseStateChangeEventArgs : EventArgs
{
    public GameObject button;
    public PurchaseStateChangeEventArgs(GameObject button)
    {
        this.button = button;
    }
}
