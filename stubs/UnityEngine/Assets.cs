// Stands in for the engine's assets (UnityEngine): Mesh (vertex data with normals and bounds worked
// out from it), Material (a color) and Texture.
namespace UnityEngine
{
	public class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
		int[] _triangles = new int[0];
		Vector2[] _uv = new Vector2[0];

		// The engine hands out copies of the arrays.
		public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = (Vector3[])value.Clone(); }
		public int[] triangles { get => (int[])_triangles.Clone(); set => _triangles = (int[])value.Clone(); }
		public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = (Vector2[])value.Clone(); }
		public Vector3[] normals => (Vector3[])_normals.Clone();
		public int vertexCount => _vertices.Length;
		public Bounds bounds { get; private set; }

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(_vertices[0], Vector3.zero);
			foreach (Vector3 v in _vertices) b.Encapsulate(v);
			bounds = b;
		}

		// Each vertex gets the normalized sum of its triangles' face normals.
		public void RecalculateNormals()
		{
			var n = new Vector3[_vertices.Length];
			for (int i = 0; i + 2 < _triangles.Length; i += 3) {
				int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
				Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
				n[a] += face; n[b] += face; n[c] += face;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			_normals = n;
		}
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public Material() { }
		public Material(Material source) { name = source.name; color = source.color; }
		// "_Color" is the property that color names.
		public void SetColor(string propertyName, Color value) { if (propertyName == "_Color") color = value; }
	}

	public class Texture : Object { }
}
