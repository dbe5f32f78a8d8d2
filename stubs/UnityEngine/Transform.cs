// Stands in for the engine's Transform: the object hierarchy with local position, rotation and
// scale, and world values computed through the chain of parents.
using System.Collections.Generic;

namespace UnityEngine {

/// <summary>
/// Keeps each transform's local position, rotation and scale, and works out world values by walking
/// up through its parents. Setting parent reattaches the transform and then restores its world
/// values.
/// </summary>
public class Transform : Component {
	Transform _parent;
	internal readonly List<Transform> children = new List<Transform>();
	public Vector3 localPosition;
	public Quaternion localRotation = Quaternion.identity;
	public Vector3 localScale = Vector3.one;

	// Setting the parent keeps the world position, rotation and scale, as the engine does.
	public Transform parent {
		get { return _parent; }
		set {
			Vector3 p = position, s = lossyScale;
			Quaternion r = rotation;
			Attach(value);
			position = p;
			rotation = r;
			localScale = value == null ? s : Divide(s, value.lossyScale);
			EngineLoop.RefreshTree(gameObject);
		}
	}

	internal void Attach(Transform parent) {
		if (_parent != null) _parent.children.Remove(this);
		_parent = parent;
		if (parent != null) parent.children.Add(this);
	}

	public Vector3 position {
		get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
		set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
	}
	public Quaternion rotation {
		get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
		set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
	}
	public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
	public Vector3 lossyScale { get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); } }

	public Vector3 right { get { return rotation * Vector3.right; } }
	public Vector3 up { get { return rotation * Vector3.up; } }
	public Vector3 forward { get { return rotation * Vector3.forward; } }

	public Vector3 TransformPoint(Vector3 p) {
		p = localPosition + localRotation * Vector3.Scale(localScale, p);
		return _parent == null ? p : _parent.TransformPoint(p);
	}
	public Vector3 InverseTransformPoint(Vector3 p) {
		if (_parent != null) p = _parent.InverseTransformPoint(p);
		return Divide(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
	}

	static Vector3 Divide(Vector3 a, Vector3 b) {
		return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
	}
}

}
