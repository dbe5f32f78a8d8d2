using UnityEngine;

/// <summary>
/// Holds a numeric type value; nothing in these files reads it.
/// </summary>
public class DoorFrame : MonoBehaviour {
    public int type = 1;
}
