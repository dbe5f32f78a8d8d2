using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Runs in the editor as well, so the mesh is reshaped live while the point is moved.
/// </summary>
[ExecuteInEditMode]
public class ModificationPoint : MonoBehaviour {
	
	bool isInitialized = false;
	Mesh mesh;
	Vector3[] vertices;
	Vector3 vertex;

	[SerializeField] Vector3 initPointLocalPosition;

	float xPos;
	float yPos;
	float zPos;

	Dictionary<int, Vector3> initVerticesLocalPositions = new Dictionary<int, Vector3>();
	public List<int> selectedVertices = new List<int>();

	public MeshFilter meshFilter;
	public Collider selectedArea;

	private void OnDrawGizmosSelected () {
		foreach (var index in selectedVertices) {
			Gizmos.color = Color.yellow;
			Gizmos.DrawSphere (meshFilter.transform.TransformPoint(vertices[index]), 0.1f);
		}
	}

	/// <summary>
	/// Offsets come from the serialized init position, so the selection and initPointLocalPosition
	/// must match the mesh's rest shape.
	/// </summary>
	private void Initialize () {
		if (isInitialized)
			return;

		mesh = meshFilter.mesh;
		vertices = mesh.vertices;

		SetInitLocalPositions ();

		// The area, if any, is hidden unless it carries a ModificationPoint itself.
		if (selectedArea != null && selectedArea.GetComponent<ModificationPoint>() == null) {
			selectedArea.gameObject.SetActive(false);
		}

		isInitialized = true;
	}

	private void Update () {
		if (!isInitialized) {
			Initialize ();
		}

		Vector3 basePosition = this.transform.position;
		Transform tileTransform = this.meshFilter.transform;
		Vector3 localBasePosition = tileTransform.InverseTransformPoint (basePosition);

		vertices = mesh.vertices;

		foreach (int i in selectedVertices) {
			vertex = vertices [i];

			// Each vertex keeps its rest offset from the point, so the group moves rigidly with
			// it.
			var lpos = initVerticesLocalPositions [i];
			xPos = localBasePosition.x + lpos.x;
			yPos = localBasePosition.y + lpos.y;
			zPos = localBasePosition.z + lpos.z;
			vertices [i] = new Vector3 (xPos, yPos, zPos);
		}

		Vector2[] uv = new Vector2[vertices.Length];
		for (int i = 0; i < uv.Length; i++) {
			uv [i] = new Vector2 (vertices [i].x, vertices [i].z);
		}

		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}

	/// <summary>
	/// Offsets of an earlier selection are dropped first. Throws on a duplicate index in
	/// selectedVertices.
	/// </summary>
	private void SetInitLocalPositions () {
		initVerticesLocalPositions.Clear();
		foreach (int i in selectedVertices) {
			initVerticesLocalPositions.Add (i, vertices [i] - initPointLocalPosition);
		}
	}

	/// <summary>
	/// Editor-time selection reads sharedMesh so no instance mesh is created, and leaves the mesh
	/// that Update reshapes as it is; with no area the selection stays empty. The offsets are taken
	/// again for the new selection at the next Update.
	/// </summary>
	public void SelectVertices () {

		selectedVertices.Clear();
		isInitialized = false;

		Mesh sharedMesh = meshFilter.sharedMesh;
		if (selectedArea == null)
			return;

		selectedArea.gameObject.SetActive(true);

		vertices = sharedMesh.vertices;
		for (int i = 0; i < vertices.Length; i++) {
			vertex = vertices[i];
			Vector3 vertexPosition = meshFilter.transform.TransformPoint (vertex);

			if (selectedArea.bounds.Contains(vertexPosition)) {
				selectedVertices.Add(i);
			}
		}
	}
}
