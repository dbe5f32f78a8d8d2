/*
 * Turns touches into messages on the touched objects: each frame, new fingers get a TargetedTouch
 * built from a main-camera raycast, then touches in the Began phase send OnTap or OnDoubleTap and
 * moving ones send OnTouchMove to their target transform.
 */
using UnityEngine;
using System.Collections.Generic;

public class TouchGestures : Singleton<TouchGestures> {
    Ray ray;
    RaycastHit hit;
    Vector3 screenPoint;
    TargetedTouch targetedTouch;
    public List<TargetedTouch> targetedTouches = new List<TargetedTouch>();

    // Update is called once per frame
    void Update() {

        targetedTouches =
            UpdateTargetedTouches(targetedTouches);
        foreach (TargetedTouch targetedTouch in targetedTouches) {
            TouchInfo touchInfo = targetedTouch.touchInfo;

            if (touchInfo.phase == TouchPhase.Began) {
                // A Began touch fires on its first frame via isNewest, and later only while its
                // deltaTime exceeds 0.05 seconds; a tapCount of two or more with deltaTime under
                // 0.3 seconds makes it a double tap.
                if (targetedTouch.isNewest
                || touchInfo.deltaTime > 0.05f
                ) {

                    targetedTouch.isNewest = false;
                    string methodName = "OnTap";
                    if (
                    touchInfo.deltaTime < 0.3f &&
                    touchInfo.tapCount >= 2 &&
                    touchInfo.phase != TouchPhase.Moved) {
                        methodName = "OnDoubleTap";
                    }
                    if (targetedTouch.targetTransform) {
                        targetedTouch.targetTransform.SendMessage(
                            methodName, targetedTouch,
                            SendMessageOptions.DontRequireReceiver);
                    }
                    continue;
                }
            }

            if (touchInfo.phase ==
                TouchPhase.Moved) {

                if (targetedTouch.targetTransform) {

                    targetedTouch.targetTransform
                        .SendMessage("OnTouchMove", targetedTouch,
                        SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
    List<TargetedTouch> UpdateTargetedTouches(List<TargetedTouch> targetedTouches) {

        foreach (Touch touch in Input.touches) {
            if (touch.phase == TouchPhase.Began) {
                TargetedTouch existingTouch = targetedTouches.Find(tt =>
                tt.touchInfo.fingerId == touch.fingerId);
                // A finger that is already tracked keeps its existing TargetedTouch.
                if (existingTouch) {
                    continue;
                }
                screenPoint =
                    new Vector3(touch.position.x,
                    touch.position.y, 0);

                ray = Camera.main.ScreenPointToRay(screenPoint);
                // The hit is passed on even when nothing is struck; Initialize leaves such a touch
                // without a target.
                Physics.Raycast(ray, out hit);

                targetedTouch = TargetedTouch.Create(
                    new TouchInfo(touch),
                    hit
                );
                AddTargetedTouch(targetedTouch);

            }

        }
        // A destroyed TargetedTouch compares equal to null under Unity's object equality, so ended
        // touches drop out here once their destruction completes.
        targetedTouches.RemoveAll(tt => tt == null);
        return targetedTouches;
    }

    public void AddTargetedTouch(TargetedTouch targetedTouch) {
        targetedTouch.transform.parent = transform;
        targetedTouch.transform.name = "Targeted Touch";
        targetedTouches.Add(targetedTouch);
    }
}
