/*
 * Builds a reduced mesh from a MeshFilter's mesh and caches it, with the mesh property rebuilding
 * the cache whenever it is empty. GetSlice works in two passes. It first finds the highest world y
 * among the original vertices and keeps only the vertices within 0.01 of it, together with the
 * triangles made entirely of them. It then re-indexes those triangles into a compact new mesh,
 * merging vertices that share a position.
 */
using UnityEngine;
using System.Collections.Generic;

public class MS_MeshSlicer : MonoBehaviour {
    public World.Direction direction;
	// can be sliced or original mesh or something else
	public Mesh mesh {
		get {
            if (slicedMesh != null) {
                return slicedMesh;
            }
            // UpdateSlicedMesh assigns the cache through the private setter, so the getter returns
            // a freshly built slice.
            UpdateSlicedMesh();
			return slicedMesh;
		}
		private set {
			slicedMesh = value;
		}
	}
    private bool isInitialized;
    private Mesh slicedMesh;
    public Mesh originalMesh;
    public MeshFilter originalMeshFilter;
    private List<Vector3> includedVertices = new List<Vector3>();
    private List<int> includedTriangles = new List<int>();
    private List<Vector3> newVertices = new List<Vector3>();
    private List<int> newTriangles = new List<int>();

    /// <summary>
    /// Skips self-initialisation when Shapist and its level manager exist.
    /// </summary>
    public void Start() {
        if (!Shapist.isDefined || Shapist.levelManager == null) {
            Initialize();
        }
    }
    public void Initialize() {
        if (isInitialized) {
            return;
        }
        isInitialized = true;
        originalMeshFilter = GetComponent<MeshFilter>();
        // Reading MeshFilter.mesh gives this object its own mesh instance, which later slices are
        // read from.
        originalMesh = originalMeshFilter.mesh;
        UpdateSlicedMesh();
    }
    private void OnDrawGizmos() {
    }

    // Gets original mesh and cutts the points in the direction
    public Mesh GetSlice(World.Direction direction) {
        if (originalMesh == null) {
            originalMesh = GetComponent<MeshFilter>().mesh;
        }
        Vector3 maxVertex = Vector3.zero;
        // Relies on originalMeshFilter having been set, normally by Initialize; it is null before
        // that.
        Transform meshTransform = originalMeshFilter.transform; // our sliced instances should be attached to original gameObject

        float max = 0;
        // Only Up is measured. Starting at float.MinValue lets meshes lying wholly below y 0 still
        // find a top. For every other direction each projection stays 0, so every vertex is kept
        // and the slice covers the whole mesh.
        if (direction == World.Direction.Up) {
            max = float.MinValue;
        }
        foreach (Vector3 vertex in originalMesh.vertices) {
            Vector3 vertexGlobal = meshTransform.TransformPoint(vertex);
            float vertexProjection = 0;
            if (direction == World.Direction.Up) {
                vertexProjection = vertexGlobal.y;
            }
            if (vertexProjection > max) {
                max = vertexProjection;
                maxVertex = vertex;
            }
        }


        includedVertices.Clear();
        Vector3 maxVertexGlobal = meshTransform.TransformPoint(maxVertex);
        float maxProjection = 0;
        if (direction == World.Direction.Up) {
            maxProjection = maxVertexGlobal.y;
        }
        foreach (Vector3 vertex in originalMesh.vertices) {
            Vector3 vertexGlobal = meshTransform.TransformPoint(vertex);
            float vertexProjection = 0;
            if (direction == World.Direction.Up) {
                vertexProjection = vertexGlobal.y;
            }
            // Vertices within 0.01 world units of the top are treated as lying on it. For a unit
            // cube spanning y 0 to 1, only the y = 1 corners pass.
            if (Mathf.Abs(maxProjection - vertexProjection) <= 0.01) {
                includedVertices.Add(vertex);
            }
        }


        includedTriangles.Clear();
        for (int i = 0; i < originalMesh.triangles.Length / 3; i++) {
            int triangleIndex = i * 3;
            int index0 = originalMesh.triangles[triangleIndex];
            int index1 = originalMesh.triangles[triangleIndex + 1];
            int index2 = originalMesh.triangles[triangleIndex + 2];
            Vector3 vT0 = originalMesh.vertices[index0];
            Vector3 vT1 = originalMesh.vertices[index1];
            Vector3 vT2 = originalMesh.vertices[index2];

            bool isVertex0Included = includedVertices.FindIndex((Vector3 iv) => iv == vT0) != -1;
            bool isVertex1Included = includedVertices.FindIndex((Vector3 iv) => iv == vT1) != -1;
            bool isVertex2Included = includedVertices.FindIndex((Vector3 iv) => iv == vT2) != -1;

            // A triangle is kept only if all three of its corners lie on the top, which excludes
            // the side faces that merely touch it.
            if (isVertex0Included && isVertex1Included && isVertex2Included) {
                includedTriangles.Add(index0);
                includedTriangles.Add(index1);
                includedTriangles.Add(index2);
            }
        }

        newVertices.Clear();
        newTriangles.Clear();
        for (int i = 0; i < includedTriangles.Count / 3; i++) {
            int triangleIndex = i * 3;
            for (int j = 0; j < 3; j++) { // vT0, vT1, vT2
                int origTriangleIndex = includedTriangles[triangleIndex + j];
                Vector3 vertex = originalMesh.vertices[origTriangleIndex];
                // Vertices are merged by position. The unit cube's top face ends up with 4
                // vertices and 2 triangles, and the recalculated normals are smoothed across the
                // shared corners.
                int vertexIndex = newVertices.FindIndex((Vector3 v) => v == vertex);

                if (vertexIndex == -1) {
                    newVertices.Add(vertex);
                    newTriangles.Add(newVertices.Count - 1);
                }
                else {
                    newTriangles.Add(vertexIndex);
                }
            }
        }

        Mesh slicedMesh = new Mesh ();
		slicedMesh.vertices = newVertices.ToArray ();
		slicedMesh.triangles = newTriangles.ToArray ();
		slicedMesh.RecalculateBounds ();
		slicedMesh.RecalculateNormals ();
        return slicedMesh;
    }


	public void UpdateSlicedMesh () {
		mesh = GetSlice (this.direction);
	}
}
