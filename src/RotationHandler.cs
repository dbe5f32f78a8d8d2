/*
 * Turns a press on this object into a rotation drag of its parent tile, and a release into a fully
 * frozen rest. OnEnable finds or adds the press and release gestures and subscribes to them;
 * OnDisable unsubscribes. SetRotationOn marks both this handler and the tile's dragable as
 * rotating, frees the rigidbody's Y rotation and hands the tile to JointManager through the shared
 * drag-corner joint. SetRotationOff clears those flags, and the dragging flag too, and freezes
 * every rotation axis again.
 */
using System;
using UnityEngine;

using TouchScript;
using TouchScript.Gestures;

public class RotationHandler : MonoBehaviour
{
    /// <summary>
    /// Guards both handlers, so a repeated press or release does nothing until the opposite event
    /// has run.
    /// </summary>
    public bool isRotating;

        
    Transform  tileTransform;
    Tile tile;
    
    ConfigurableJoint joint;

    PressGesture pressGesture;
    ReleaseGesture releaseGesture;

    void Start()
    {
        // The handler sits on a child of the tile, so the parent transform is the tile that gets
        // rotated and whose rigidbody is constrained.
        tileTransform = transform.parent;
        tile = tileTransform.GetComponent<Tile>();
        
        joint = JointManager.FindJoint(JointManager.JointNames.DragCorner.ToString());
    }

    void OnEnable() {

        if (pressGesture == null)
        {
            // A gesture already on the object is reused, and one is added only when none exists,
            // so re-enabling never stacks duplicates.
            pressGesture = gameObject.GetComponent<PressGesture>();
        }
        if(pressGesture == null) {
            pressGesture = gameObject.AddComponent<PressGesture>();
        }
        if(releaseGesture == null) {
            releaseGesture = gameObject.GetComponent<ReleaseGesture>();
        }
        if(releaseGesture == null) {
           releaseGesture = gameObject.AddComponent<ReleaseGesture>();
        }
        pressGesture.Pressed += SetRotationOn;
        releaseGesture.Released += SetRotationOff;
    }

    void OnDisable() {
        if(pressGesture != null) {
            // Unsubscribing here keeps a disabled handler from reacting, and keeps OnEnable from
            // attaching the same handler twice.
            pressGesture.Pressed -= SetRotationOn;
        }
        if(releaseGesture != null) {
            releaseGesture.Released -= SetRotationOff;
        }
    }
    
    void SetRotationOn(object sender, EventArgs e)
    {
        if (isRotating)
        {
            return;
        }

        isRotating = true;
        tile.dragable.isRotating = true;

        // Only Y rotation stays free, so the tile turns about its vertical axis in the horizontal
        // plane and keeps its height.
        tileTransform.rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationZ;

        // The callback drops the drag when the pointer ray hits another rigidbody or hits nothing,
        // and only while this handler is 0.5 units or more from the joint. Dropping it disconnects
        // the joint and deselects the tile.
        JointManager.DragObjectBy(joint, tileTransform.rigidbody, () =>
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

           

            bool isCloseToJoint = Vector3.Distance(joint.transform.position, transform.position) < 0.5f;

            if (Physics.Raycast(ray, out hit))
            {
                if (hit.rigidbody != tileTransform.rigidbody && !isCloseToJoint)
                {

                    JointManager.Instance.DisconnectJoint(joint);
                    tile.isSelected = false;
                }
            }
            else
            {
                if (!isCloseToJoint)
                {
                    JointManager.Instance.DisconnectJoint(joint);
                    tile.isSelected = false;
                }
            }

            // Either branch gives the joint's linear limit a spring of 50.
            SoftJointLimit limit = new SoftJointLimit(); 

            if(tile.collisionCount > 0) {
                limit.spring = 50;
                joint.linearLimit = limit;                
            } else {
                limit.spring = 50;
                joint.linearLimit = limit;
            }

        });
    }

    void SetRotationOff(object sender, EventArgs e)
    {
        if (!isRotating)
        {
            return;
        }
        isRotating = false;
        tile.dragable.isRotating = false;
        tile.dragable.isDragging = false;

        // Y rotation is frozen again and angular drag is set to 20, so any spin left after the
        // release dies out quickly.
        tileTransform.rigidbody.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
        tileTransform.rigidbody.angularDrag = 20;
        tile.isSelected = false;

    }

}
