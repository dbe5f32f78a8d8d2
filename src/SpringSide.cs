/*
 * One end of a spring tile, in one of two modes. Locked, it sits at half the minimum spacing from
 * the spring center. Unlocked, it rides on its own rigidbody, tied to the spring's center by a
 * ConfigurableJoint whose linear limit carries the spring force. Initialize and Install record the
 * side's resting local position and the world direction it expands in, which points away from the
 * opposite side. Uninstall and ResetCo put the side back at that resting position, and Update
 * moves both sides together when an unlocked side drifts fast across the expanding axis.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TouchScript;
using TouchScript.Gestures;

public class SpringSide : MonoBehaviour {

    bool isInitialized = false;
    bool isInstalled = false;
    bool _isLocked = false;
    
    ConfigurableJoint joint;

    public Vector3 initLocalPosition;
    public Vector3 directionFromOtherSide;
    public Spring spring;
    /// <summary>
    /// Derived from the normalized vector from the opposite side. A value of None makes Update
    /// recompute it.
    /// </summary>
    public World.Direction expandingDirection = World.Direction.None;
    
    public Transform meshTransform;
    public List<Transform> points;
    public List<Raycaster> frontRaycasters;
    public List<Raycaster> sideRaycasters;

    public SpringSide OppositeSide
    {
        get
        {
            // The first entry in the spring's sides that is not this one, or null when there is
            // none.
            return spring.sides.Find(delegate (SpringSide s)
            {
                return (s != this);
            });
        }
    }

    public bool isLocked
    {
        get
        {
            return _isLocked;
        }

        set
        {
            _isLocked = value;
            if (_isLocked)
            {
                // The side is made kinematic before its joint and rigidbody are removed and it is
                // pinned to the spring.
                if (rigidbody)
                {
                    rigidbody.isKinematic = true;
                }

                ClearPhysics();
                transform.parent = spring.transform;
                // Example: a minimum spacing of 1 places the side 0.5 from the center along
                // directionFromOtherSide.
                transform.position = spring.springCenterPoint + directionFromOtherSide * spring.minDistanceBetweenSides * 0.5f;
            }
            else
            {                
                // Unlocking moves the side up to the spring's parent, so it moves by physics
                // rather than with the spring transform.
                transform.parent = spring.transform.parent;
                meshTransform.collider.isTrigger = true;

                if (rigidbody == null)
                {
                    gameObject.AddComponent<Rigidbody>();
                }
                rigidbody.constraints = RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationX;

                meshTransform.collider.isTrigger = false;
                
                // The side must not collide with the spring's own box colliders, or the spring
                // body would push its own sides apart.
                Physics.IgnoreCollision(spring.boxCollider, meshTransform.collider, true);
                

                if (spring.minBoxCollider != null)
                {
                    Physics.IgnoreCollision(spring.minBoxCollider, meshTransform.collider, true);
                }

              

                if (joint == null)
                {
                    joint = gameObject.AddComponent<ConfigurableJoint>();

                }

                // The joint is connected while the side sits at half the balanced spacing from the
                // center, and the side is then put back where it was. The joint is therefore set
                // up relative to the balanced spot, not the current one.
                Vector3 curWorldPos = transform.position;

                transform.position = spring.springCenterPoint + directionFromOtherSide * spring.balancedDistanceBetweenSides * 0.5f;

                joint.connectedBody = spring.centerJointTransform.rigidbody;


                transform.position = curWorldPos;

                // Only motion along the joint's X axis is allowed, inside a soft limit whose
                // spring is the spring's force.
                joint.xMotion = ConfigurableJointMotion.Limited;
                joint.yMotion = ConfigurableJointMotion.Locked;
                joint.zMotion = ConfigurableJointMotion.Locked;

                SoftJointLimit springLimit = new SoftJointLimit();
                springLimit.spring = spring.springForce;
                joint.linearLimit = springLimit;

            }
        }
    }

    public void UpdateExpandingDirection()
    {
        directionFromOtherSide = transform.position - OppositeSide.transform.position;
        directionFromOtherSide.Normalize();
        expandingDirection = EVector3.GetWorldDirection(directionFromOtherSide);
    }

    public void Initialize()
    {
        if (isInitialized)
            return;
        UpdateExpandingDirection();
        isInitialized = true;
        // A joint already on the object is picked up, so SpringForce can read and set it before
        // the side is ever unlocked.
        joint = GetComponent<ConfigurableJoint>();
    }
    
    public void Install()
    {
        if (isInstalled)
            return;
        if (!isInitialized) {
            Initialize();
        }
        UpdateExpandingDirection();
        // This is the local position that Uninstall and ResetCo restore.
        initLocalPosition = transform.localPosition;
        isInstalled = true;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawCube(transform.position, new Vector3(0.2f, 0.2f, 0.2f));
    }

    public bool IsExpandingDirectionIsConstrained
    {
        get
        {
            // True only when the tile has a legacy dragable with a constraint in this side's
            // expanding direction.
            if (!spring.GetTile().dragable.legacyDragable)
                return false;
            if (spring.GetTile().dragable.legacyDragable.constraints.Find(delegate(Constraint c)
            {
                return (c.direction == expandingDirection);
            }) != null) return true;
            return false;

        }
    }

    void Update()
    {
        if (expandingDirection == World.Direction.None)
        {
            Debug.LogWarning(spring + ". A spring's side expandingDirection equals None for some reason.");
            UpdateExpandingDirection();
        }



        if (!isLocked && rigidbody != null)
        {
            float posDelta = 0;
            Vector3 side2OffsetDelta = Vector3.zero;

            float moveSpeed = 0;
            // An x-expanding spring checks the Z offset and Z speed, and a z-expanding spring
            // checks the X offset and X speed. Both measure motion across the expanding axis.
            switch (spring.expandingAxis)
            {
                case Spring.ExpandingAxis.x:
                    posDelta = transform.position.z - spring.springCenterPoint.z;
                    side2OffsetDelta = new Vector3(0, 0, posDelta);
                    moveSpeed = rigidbody.velocity.z;
                    break;
                case Spring.ExpandingAxis.z:
                    posDelta = transform.position.x - spring.springCenterPoint.x;
                    side2OffsetDelta = new Vector3(posDelta, 0, 0);
                    moveSpeed = rigidbody.velocity.x;
                    break;
            }
            // Example: a side 0.2 off the center line moving at 4 units per second shifts the
            // opposite side by the same 0.2, so the pair slides together.
            if (Mathf.Abs(posDelta) >= 0.15f
                && Mathf.Abs(moveSpeed) >= 3)
            {
                OppositeSide.transform.position = OppositeSide.rigidbody.position + side2OffsetDelta;
            }
        }
    }


    protected void ClearPhysics()
    {
        if (joint != null)
        {
            Destroy(joint);
            joint = null;
        }
        if (rigidbody != null)
        {
            Destroy(rigidbody);
        }
    }

    public void Uninstall() {
        if (!isInstalled)
            return;

        if (rigidbody && !rigidbody.isKinematic)
        {
            rigidbody.velocity = Vector3.zero;
        }
        transform.parent = spring.transform;
        transform.localPosition = initLocalPosition;
        isInstalled = false;
    }

    protected IEnumerator ResetCo()
    {
        
        ClearPhysics();

        if (rigidbody)
        {
            rigidbody.velocity = Vector3.zero;
        }

        // Waiting until the end of the frame lets the destroyed joint and rigidbody go before the
        // side is reparented and its local position restored.
        yield return new WaitForEndOfFrame();
        transform.parent = spring.transform;

        transform.localPosition = initLocalPosition;
        yield return 0;
    }
    
    public float SpringForce
    {
        get
        {
            // Without a joint the force reads 0 and writes are ignored. A write replaces the whole
            // limit with a fresh one that carries only the new spring value.
            if (joint == null) return 0;
            return joint.linearLimit.spring;
        }
        set
        {
            if(joint != null && joint.linearLimit.spring != value) {
                SoftJointLimit newSpringLimit = new SoftJointLimit();
                newSpringLimit.spring = value;
                joint.linearLimit = newSpringLimit;
            }
        }
    }

}
