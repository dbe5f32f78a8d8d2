using UnityEngine;

/// <summary>
/// A door frame; its type is the number in its pool's name (door_frameN), kept in the level data.
/// </summary>
public class DoorFrame : MonoBehaviour {
    public int type = 1;
}
