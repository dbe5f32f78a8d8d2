/*
 * Links a solid to its MS_Dragable and carries a movability flag. It exposes a mesh, read from the
 * meshSlicer field, and a mesh transform.
 */
using UnityEngine;

public class MS_Solid : MonoBehaviour {
    private MS_MeshSlicer meshSlicer;

    private Mesh _mesh;
    private Transform _meshSlicerTransform;

    public MS_Dragable dragable;

    public bool isMovable = true;

    public void Initialize(MeshFilter meshFilter) {
    }

    public Mesh mesh {
        get {
            return meshSlicer.mesh;
        }
    }
    public Transform meshTransform {
        get {
            return _meshSlicerTransform;
        }
    }
}
