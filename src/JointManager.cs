/*
 * A singleton that drags rigidbodies with the mouse by attaching them to ConfigurableJoints
 * gathered from its children at Awake. A drag moves the joint's transform to the raycast hit point
 * and connects the body. Then, each frame, it keeps the joint on the current mouse ray at the
 * original hit distance and calls onDrag. When the left button is released, the joint is
 * disconnected. DoWhileDragging only calls a callback each frame while the button is held.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class JointManager : Singleton <JointManager>
{
    public enum JointNames
    {
        DragTile,
        DragCorner,
        DragCornerFixed
    }
    private RaycastHit hit;
    private Ray ray;
    private float oldDrag;
    private float oldAngularDrag;
    private List <ConfigurableJoint> joints = new List<ConfigurableJoint>();
    
    public static ConfigurableJoint FindJoint (string name)
    {
        // Returns the first child joint whose GameObject name matches, or null if none does.
        return Instance.joints.Find((ConfigurableJoint joint) => {
            return joint.name == name;
        });
    }

    public static void DragObjectBy (ConfigurableJoint joint, Rigidbody body)
    {
        RaycastHit hit;
        // Casts up to 100 units from the main camera through the mouse position and passes the hit
        // on to start the drag.
        Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 100f);
        DragObjectBy (joint, body, delegate{}, hit);
    }

    public static void DragObjectBy (ConfigurableJoint joint, Rigidbody body, System.Action onDrag)
    {
        RaycastHit hit;
        Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 100f);
        DragObjectBy (joint, body, onDrag, hit);
    }

    public static void DragObjectBy (ConfigurableJoint joint, Rigidbody body, System.Action onDrag, RaycastHit hit)
    {
        Instance.StartCoroutine(Instance.DragObject(joint, body, onDrag, hit));
    }

    public static void DoWhileDragging (System.Action onDrag)
    {
        Instance.StartCoroutine(Instance.OnDrag(onDrag));
    }

    void Awake ()
    {
        joints = GetComponentsInChildren<ConfigurableJoint>().ToList();
    }

    public void DisconnectJoint (ConfigurableJoint joint){
        // Does nothing when no body is connected.
        if (!joint.connectedBody) {
            return;
        }
        joint.connectedBody = null;
    }

    private IEnumerator DragObject(ConfigurableJoint joint, Rigidbody body, System.Action onDrag, RaycastHit hit)
    {
        joint.transform.position = hit.point;
        joint.connectedBody = body;

        while(Input.GetMouseButton(0)){
            ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            onDrag();
            // Keeping hit.distance fixed moves the grab point along the current mouse ray at the
            // same distance from the camera as the first hit.
            joint.transform.position = ray.GetPoint(hit.distance);
            yield return 0;
        }

        DisconnectJoint(joint);
        yield return 0;
    }

    private IEnumerator OnDrag(System.Action onDrag)
    {
        while (Input.GetMouseButton(0)) {
            onDrag();
            yield return 0;
        }
    }
}
