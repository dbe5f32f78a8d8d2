/*
 * Tracks which colliders are inside this object's box trigger, ignoring any whose layer is in
 * cullingMask or whose name or tag is listed. Trigger enter adds each collider once, and trigger
 * exit removes it. A coroutine started on each enable re-checks the list every manualUpdateTime
 * seconds. Turning isActive off disables the box and empties the list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class BasicTrigger : MonoBehaviour
{
	BoxCollider boxCollider;
	public LayerMask cullingMask;
	public List<string> cullingNamesOrTags = new List<string>();

	bool _isActive = true;

	public List<Collider> colliders = new List<Collider>();

	public float manualUpdateTime = 0.25f;

	void Awake()
	{
		boxCollider = GetComponent<BoxCollider>();
	}

	void OnTriggerEnter(Collider collider)
	{
		GameObject objectOfCollision = collider.gameObject;
		// Layer 3 gives 1 << 3 = 8; if the mask has bit 3 set, the result is nonzero and the
		// object is ignored.
		int layerAndMask = cullingMask.value & (1 << collider.gameObject.layer);
		
		//layer
		if(layerAndMask != 0)
			return;

		//tags and names
		for (int i = 0; i < cullingNamesOrTags.Count; i++)
		{
			if(objectOfCollision.name == cullingNamesOrTags[i] || objectOfCollision.tag == cullingNamesOrTags[i])
			{
				return;
			}
		}

		if(colliders.FindIndex(c => c == collider) != -1)
			return; //this was already collidered with
		
		colliders.Add(collider);
	}

	void OnTriggerExit(Collider collider)
	{
		colliders.Remove(collider);
	}

	void OnEnable()
	{
		StartCoroutine(UpdateCollidersList());
	}

	IEnumerator UpdateCollidersList()
	{
		while(true)
		{
			if(isActive)
			{
				// Loops over a copy so removing entries inside the loop is allowed.
				foreach (Collider collider in colliders.ToArray())
				{
					// Drops colliders that were destroyed or disabled, or whose bounds no longer
					// overlap the box.
					if(boxCollider == null || collider == null || !collider.enabled || !boxCollider.bounds.Intersects(collider.bounds))
					{
						colliders.Remove(collider);
						continue;
					}

					bool removeCollider = false;
					bool colliderIsAMesh = collider is MeshCollider;

					if(colliderIsAMesh)
					{
						MeshCollider targetMeshCollider = (MeshCollider)collider;

						// Finds the mesh point nearest the box center in mesh space and converts
						// it back to world space. A ray from that point toward the center that
						// hits the box within 10 units removes the collider.
						Vector3 centerOfBoundsRelativeToTarget = collider.transform.InverseTransformPoint(boxCollider.bounds.center);
						Vector3 nearestPoint = HMesh.NearestPointOnMesh(centerOfBoundsRelativeToTarget, targetMeshCollider.sharedMesh);
						Vector3 nearestPointGlobal = targetMeshCollider.transform.TransformPoint(nearestPoint);

						Vector3 boundingBoxCenter = boxCollider.bounds.center;
						// Equal points would give a zero direction, so the check is skipped.
						if(boundingBoxCenter == nearestPointGlobal) continue;
						Vector3 directionFromNearestToCenter = (boundingBoxCenter - nearestPointGlobal).normalized;
						Ray ray = new Ray(nearestPointGlobal, directionFromNearestToCenter);
						RaycastHit hitInfo;
						bool hit = boxCollider.Raycast(ray, out hitInfo, 10);
						if(hit)
						{
							colliders.Remove(collider);
						}
					}
				}
			}
			yield return new WaitForSeconds(manualUpdateTime);
		}
	}

	public void SetCollider(Vector3 size)
	{
		if(boxCollider != null)
		{
			// Replaces any existing box, and later checks use the new one.
			Destroy(boxCollider);
			boxCollider = null;
		}
		boxCollider = gameObject.AddComponent<BoxCollider>();
		boxCollider.size = size;
		boxCollider.isTrigger = true;
	}

	public bool isActive
	{
		set
		{
			_isActive = value;
			// Needs a box from Awake or SetCollider, or this line throws.
			boxCollider.enabled = _isActive;
			if(!_isActive)
			{
				colliders.Clear();
			}
		}
		get
		{
			return _isActive;
		}
	}
}
