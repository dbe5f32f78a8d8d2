/*
 * Bends a tile's mesh by making the vertices inside selectedArea follow point in x and z. Awake
 * records the indices inside the area's bounds and then destroys the area. Update writes point's
 * tile-local x and z into those vertices, keeps their y, rebuilds planar UVs from x and z, and
 * recalculates normals and bounds. A tap selects the handle; releasing the mouse deselects it and
 * makes its rigidbody kinematic.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ModificationHandler : MonoBehaviour, ISimpleTouchGestures {
	
	public bool IsSelected { get; set; }

	Tile tile;
	Transform tileTransform;
	ConfigurableJoint joint;
	MeshFilter tileMeshFilter;
	Mesh mesh;
	Vector3[] vertices;
	Vector3 vertex;
	
	List<int> selectedVertices = new List<int>();
	
	public Transform point;
	public Collider selectedArea;
	public Collider limits;
	public List<Raycaster> raycasters = new List<Raycaster>();
	
	public float smooth = 100.0f;
	public bool isActive = false;

	public Vector3 initPointPosition;
	
	private void Awake () {
		tileTransform = this.transform.parent;
		tile = tileTransform.GetComponent <Tile> ();

		if (tile.meshTransform) {
			tileMeshFilter = tile.meshTransform.GetComponent<MeshFilter> ();
		}
		else {
			tileMeshFilter = tileTransform.GetComponent<MeshFilter> ();
		}
		
		// Reading MeshFilter.mesh gives this object its own mesh instance, so edits do not touch
		// the shared asset.
		mesh = tileMeshFilter.mesh;
		initPointPosition = tileTransform.InverseTransformPoint (point.position);

		vertices = mesh.vertices;
		for (int i = 0; i < vertices.Length; i++) {
			vertex = vertices[i];
			var vertexPosition = tileTransform.TransformPoint (vertex);

			if (selectedArea.bounds.Contains(vertexPosition)) {
				selectedVertices.Add(i);
			}
		}

		Destroy (selectedArea.gameObject);
	
	}

	private void Update () {
		vertices = mesh.vertices;

		foreach (int selectedVertex in selectedVertices) {
			vertex = vertices[selectedVertex];
			vertices[selectedVertex] = new Vector3 (tileTransform.InverseTransformPoint(point.position).x, vertex.y, tileTransform.InverseTransformPoint(point.position).z);
		}

		Vector2[] uv = new Vector2[vertices.Length];
		for (int i = 0; i < uv.Length; i++) {
			uv[i] = new Vector2 (vertices[i].x, vertices[i].z);
		}

		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}

	void OnMouseDown () {
		
	}

	void OnMouseUp () {
		IsSelected = false;
		rigidbody.isKinematic = true;
		tile._isSelected = false;
	}

	void OnDrawGizmos () {
		Gizmos.color = Color.cyan;
		Gizmos.DrawWireCube(transform.position, new Vector3(0.4f, 0.05f, 0.4f));
	}

	//ISimpleTouchGestures
	public void OnTap (TargetedTouch targetedTouch) {
		// Once a tap has set isActive, further taps are ignored; nothing here clears the flag.
		if (isActive) {
			return;
		}

		IsSelected = true;
		tile._isSelected = true;
		isActive = true;
	}

	public void OnDoubleTap (TargetedTouch targetedTouch) {
		
	}
	
	public void OnTouchMove (TargetedTouch targetedTouch) {
		
	}
}
