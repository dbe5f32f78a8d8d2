// Stands in for the engine's physics, plainly: a non-kinematic rigidbody moves by its velocity
// each fixed step (forces change the velocity; drag slows it; a configurable joint holds it to its
// anchor; no gravity, no collision response); colliders have world bounding boxes, from which the
// frame loop (EngineLoop.cs) raises the trigger messages. Physics raycasts find nothing.
using System;

namespace UnityEngine {

public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

[Flags]
public enum RigidbodyConstraints {
	None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
	FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64
}

public enum ConfigurableJointMotion { Locked, Limited, Free }

public struct SoftJointLimit {
	public float spring;
}

// What OnCollisionEnter would get; nothing sends it, as bodies here never collide.
public class Collision {
	public GameObject gameObject;
}

public static class Physics {
	public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5) {
		hitInfo = default(RaycastHit);
		return false;
	}
	public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5) {
		hitInfo = default(RaycastHit);
		return false;
	}
	public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -5) {
		return new RaycastHit[0];
	}

	// The pair then gets no trigger messages.
	public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) {
		long key = EngineLoop.PairKey(collider1, collider2);
		if (ignore) EngineLoop.ignoredPairs.Add(key);
		else EngineLoop.ignoredPairs.Remove(key);
	}
}

public class Rigidbody : Component {
	public Vector3 velocity, angularVelocity, centerOfMass;
	public float mass = 1f, drag, angularDrag = 0.05f;
	public bool isKinematic, useGravity = true, detectCollisions = true;
	public RigidbodyConstraints constraints;

	public Vector3 position { get { return transform.position; } set { transform.position = value; } }
	public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
	public void MovePosition(Vector3 position) { transform.position = position; }
	public void MoveRotation(Quaternion rotation) { transform.rotation = rotation; }

	// A kinematic body ignores forces.
	public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
		if (!isKinematic) velocity += Change(force, mode);
	}
	public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) {
		if (!isKinematic) angularVelocity += Change(torque, mode);
	}

	Vector3 Change(Vector3 f, ForceMode mode) {
		switch (mode) {
			case ForceMode.Force: return f * (Time.fixedDeltaTime / mass);
			case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
			case ForceMode.Impulse: return f / mass;
			default: return f;
		}
	}

	// Bodies here never fall asleep.
	public bool IsSleeping() { return false; }
	public void WakeUp() { }

	internal void Step(float dt) {
		var joint = GetComponent<ConfigurableJoint>();
		if (joint != null) joint.Pull(this, dt);
		velocity = Free(velocity, 2) / (1f + drag * dt);
		angularVelocity = Free(angularVelocity, 16) / (1f + angularDrag * dt);
		if (velocity != Vector3.zero) transform.position += velocity * dt;
		float speed = angularVelocity.magnitude;
		if (speed > 0f) transform.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, angularVelocity / speed) * transform.rotation;
	}

	// Zeroes the frozen axes; bit is the flag of the x axis (position or rotation).
	Vector3 Free(Vector3 v, int bit) {
		int c = (int)constraints;
		return new Vector3((c & bit) != 0 ? 0 : v.x, (c & bit * 2) != 0 ? 0 : v.y, (c & bit * 4) != 0 ? 0 : v.z);
	}
}

public abstract class Collider : Component {
	public bool enabled = true, isTrigger;

	public abstract Bounds bounds { get; }

	// The rigidbody on this object or the nearest parent that has one.
	public Rigidbody attachedRigidbody {
		get {
			for (var t = transform; t != null; t = t.parent) {
				var r = t.GetComponent<Rigidbody>();
				if (r != null) return r;
			}
			return null;
		}
	}

	public Vector3 ClosestPointOnBounds(Vector3 position) {
		Vector3 min = bounds.min, max = bounds.max;
		return new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
	}

	internal bool Live {
		get {
			var r = attachedRigidbody;
			return !destroyed && enabled && gameObject.activeInHierarchy && (r == null || r.detectCollisions);
		}
	}

	// The world bounding box of a box given in this object's local space.
	protected Bounds WorldBox(Vector3 center, Vector3 size) {
		var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
		for (int i = 0; i < 8; i++)
			b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(size * 0.5f,
				new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
		return b;
	}
}

public class BoxCollider : Collider {
	public Vector3 center, size = Vector3.one;

	public override Bounds bounds { get { return WorldBox(center, size); } }

	// A ray that starts inside the box does not hit it, as in the engine.
	public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
		hitInfo = default(RaycastHit);
		Vector3 lo = transform.InverseTransformPoint(ray.origin), ld = transform.InverseTransformPoint(ray.origin + ray.direction) - lo;
		Vector3 lmin = center - size * 0.5f, lmax = center + size * 0.5f;
		float[] o = { lo.x, lo.y, lo.z }, d = { ld.x, ld.y, ld.z }, min = { lmin.x, lmin.y, lmin.z }, max = { lmax.x, lmax.y, lmax.z };
		float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
		for (int i = 0; i < 3; i++) {
			if (d[i] == 0) {
				if (o[i] < min[i] || o[i] > max[i]) return false;
				continue;
			}
			float a = (min[i] - o[i]) / d[i], b = (max[i] - o[i]) / d[i];
			enter = Math.Max(enter, Math.Min(a, b));
			exit = Math.Min(exit, Math.Max(a, b));
		}
		float distance = enter * ray.direction.magnitude;
		if (enter < 0 || enter > exit || distance > maxDistance) return false;
		hitInfo.point = ray.GetPoint(distance);
		hitInfo.distance = distance;
		return true;
	}
}

public class MeshCollider : Collider {
	public Mesh sharedMesh;

	public override Bounds bounds {
		get { return sharedMesh == null ? WorldBox(Vector3.zero, Vector3.zero) : WorldBox(sharedMesh.bounds.center, sharedMesh.bounds.size); }
	}
}

// A joint's anchor is the point of the connected body where the joint's object was when the body
// was connected (the engine configures it so by default).
public class Joint : Component {
	Rigidbody _connectedBody;
	protected Vector3 connectedAnchor;

	public Rigidbody connectedBody {
		get { return _connectedBody; }
		set {
			_connectedBody = value;
			if (value != null) connectedAnchor = value.transform.InverseTransformPoint(transform.position);
		}
	}
}

// Only held, not solved.
public class FixedJoint : Joint { }

public class ConfigurableJoint : Joint {
	public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Free, yMotion = ConfigurableJointMotion.Free, zMotion = ConfigurableJointMotion.Free;
	public SoftJointLimit linearLimit;

	// Along each of its object's axes: a locked motion keeps the body on the anchor, a limited one
	// (a limit of 0) pulls it back there by the limit's spring, damped so that it settles, and a
	// free one leaves it be.
	internal void Pull(Rigidbody body, float dt) {
		if (connectedBody == null) return;
		Vector3 a = connectedBody.transform.TransformPoint(connectedAnchor), position = a, v = Vector3.zero;
		ConfigurableJointMotion[] motions = { xMotion, yMotion, zMotion };
		Vector3[] axes = { transform.right, transform.up, transform.forward };
		for (int i = 0; i < 3; i++) {
			float offset = Vector3.Dot(body.position - a, axes[i]), speed = Vector3.Dot(body.velocity, axes[i]);
			if (motions[i] == ConfigurableJointMotion.Locked) offset = speed = 0;
			else if (motions[i] == ConfigurableJointMotion.Limited)
				speed -= (linearLimit.spring * offset + 2 * Mathf.Sqrt(linearLimit.spring * body.mass) * speed) * dt / body.mass;
			position += axes[i] * offset;
			v += axes[i] * speed;
		}
		body.position = position;
		body.velocity = v;
	}
}

}
