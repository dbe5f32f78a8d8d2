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
    /// Only these five fields are copied. deltaPosition keeps its earlier value, which is zero after
    /// the constructor.
    /// </summary>
    public void Set(Touch touch) {
        fingerId = touch.fingerId;
        position = touch.position;
        deltaTime = touch.deltaTime;
        tapCount = touch.tapCount;
        phase = touch.phase;
    }
}
