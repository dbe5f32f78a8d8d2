/*
 * Tracks one finger, or the held left mouse button, from the frame it started. Create records the
 * touch and the raycast hit taken at that moment, and Initialize starts dragging a hit
 * LegacyDragable when it is active. Each Update refreshes touchInfo from the matching input and
 * destroys the component once no match is found, which in turn releases the drag in OnDestroy.
 */
using UnityEngine;

public class TargetedTouch : MonoBehaviour {

    Vector3 lastMousePosition;
    public TouchInfo touchInfo;
    public Transform targetTransform;
    public LegacyDragable dragable;

    public Vector3 hitPosition;
    public float hitDistance;
    public bool isNewest = true;

    public static TargetedTouch Create(TouchInfo touchInfo, RaycastHit hit) {
        TargetedTouch targetedTouch = HComponent.Create<TargetedTouch>();
        targetedTouch.Initialize(touchInfo, hit);
        return targetedTouch;
    }

    void Start() {

    }

    // Update is called once per frame
    void Update() {
        TouchInfo touchInfo = new TouchInfo();
        bool touchFound = false;

        // mouse touch emulator
        if (Input.touches.Length == 0 && Input.GetMouseButton(0)) {
            Vector2 position = new Vector2(Input.mousePosition.x,
                    Input.mousePosition.y);

            if (Vector2.Distance(position, lastMousePosition) > 0) {
                touchInfo.phase = TouchPhase.Moved;
            } else {

                touchInfo.phase = TouchPhase.Stationary;
            }
            touchFound = true;
            touchInfo.position = position;
            lastMousePosition = position;
        }

        foreach (Touch touch in Input.touches) {
            if (touch.fingerId == this.touchInfo.fingerId) {

                // A same-finger touch lying more than 80 pixels from the stored position without
                // reporting Moved is ignored, which ends tracking unless another match exists.
                if (Vector2.Distance(touch.position,
                    this.touchInfo.position) > 80 &&
                    touch.phase != TouchPhase.Moved) {
                    continue;
                }
                touchFound = true;
                touchInfo.Set(touch);
            }
        }
        if (!touchFound) {

            GameObject.Destroy(gameObject);
            return;
        }
        this.touchInfo = touchInfo;
    }

    void Initialize(TouchInfo touchInfo, RaycastHit hit) {
        this.touchInfo = touchInfo;
        if (!hit.transform) {

            return;
        }
        this.targetTransform = hit.transform;
        // Stored in the target's local space so the grab offset follows the target as it moves.
        this.hitPosition = this.targetTransform.InverseTransformPoint(hit.point);
        this.hitDistance = hit.distance;
        this.dragable = this.targetTransform.GetComponent<LegacyDragable>();
        if (dragable != null && dragable.isActive) {

            dragable.SetDragging(hit);
        }
    }

    void OnDestroy() {
        if (dragable != null) {
            dragable.UnsetDragging();
        }
    }
    public Vector3 GetScreenPoint() {
        Vector3 screenPoint = new Vector3(touchInfo.position.x,
        touchInfo.position.y, 0);
        return screenPoint;
    }
    public Ray GetRay() {
        Ray ray = Camera.main.ScreenPointToRay(
            new Vector3(touchInfo.position.x,
            touchInfo.position.y, 0));
        return ray;
    }
    public Vector3 GetWorldPosition() {
        return GetRay().origin;
    }

}
