using UnityEngine;

[System.Serializable]
public struct TouchInfo {
    public int fingerId;
    public Vector2 position;
    public Vector3 deltaPosition;
    public float deltaTime;
    public int tapCount;
    public TouchPhase phase;

    public TouchInfo(Touch touch) : this() {
        Set(touch);
    }
    /// <summary>
    /// Only these four fields are copied. deltaPosition and deltaTime keep their earlier values,
    /// which are zero after the constructor.
    /// </summary>
    public void Set(Touch touch) {
        fingerId = touch.fingerId;
        position = touch.position;
        tapCount = touch.tapCount;
        phase = touch.phase;
    }
}
