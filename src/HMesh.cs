using UnityEngine;

/// <summary>
/// Mesh geometry on a mesh's own vertices, so points are given and returned in the mesh's local
/// space.
/// </summary>
public static class HMesh {
	public static Vector3 NearestPointOnMesh(Vector3 point, Mesh mesh) {
		int[] triangleVertices;
		bool isFound;
		return NearestPointOnMesh(point, mesh, out triangleVertices, out isFound);
	}

	/// <summary>
	/// Gives the nearest point on the mesh's surface and the three vertex indices of the triangle it
	/// lies on. With no triangles nothing is found and the point itself comes back.
	/// </summary>
	public static Vector3 NearestPointOnMesh(Vector3 point, Mesh mesh, out int[] triangleVertices, out bool isFound) {
		Vector3[] vertices = mesh.vertices;
		int[] triangles = mesh.triangles;
		Vector3 nearestPoint = point;
		float nearestDistance = float.MaxValue;
		triangleVertices = null;
		isFound = false;

		for (int i = 0; i + 2 < triangles.Length; i += 3) {
			Vector3 pointOnTriangle = NearestPointOnTriangle(point, vertices[triangles[i]], vertices[triangles[i + 1]], vertices[triangles[i + 2]]);
			float distance = Vector3.Distance(point, pointOnTriangle);
			if (distance < nearestDistance) {
				nearestDistance = distance;
				nearestPoint = pointOnTriangle;
				triangleVertices = new int[] { triangles[i], triangles[i + 1], triangles[i + 2] };
				isFound = true;
			}
		}
		return nearestPoint;
	}

	public static bool isPointIsOnVertex(Vector3 point, Vector3[] vertices) {
		foreach (Vector3 vertex in vertices) {
			if (vertex == point) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The two corners of the triangle's edge nearest to the point, as the very corners given.
	/// </summary>
	public static Vector3[] GetNearestEdgeToAPoint(Vector3 point, Vector3 a, Vector3 b, Vector3 c) {
		Vector3[][] edges = { new Vector3[] { a, b }, new Vector3[] { b, c }, new Vector3[] { c, a } };
		Vector3[] nearestEdge = edges[0];
		float nearestDistance = float.MaxValue;
		foreach (Vector3[] edge in edges) {
			float distance = Vector3.Distance(point, NearestPointOnSegment(point, edge[0], edge[1]));
			if (distance < nearestDistance) {
				nearestDistance = distance;
				nearestEdge = edge;
			}
		}
		return nearestEdge;
	}

	/// <summary>
	/// The point's projection on the triangle's plane when it falls strictly inside the triangle,
	/// otherwise the nearest point of its edges.
	/// </summary>
	static Vector3 NearestPointOnTriangle(Vector3 point, Vector3 a, Vector3 b, Vector3 c) {
		Vector3 ab = b - a;
		Vector3 ac = c - a;
		Vector3 ap = point - a;
		float abab = Vector3.Dot(ab, ab), abac = Vector3.Dot(ab, ac), acac = Vector3.Dot(ac, ac);
		float apab = Vector3.Dot(ap, ab), apac = Vector3.Dot(ap, ac);
		float denominator = abab * acac - abac * abac;
		if (denominator != 0) {
			float v = (acac * apab - abac * apac) / denominator;
			float w = (abab * apac - abac * apab) / denominator;
			if (v > 0 && w > 0 && v + w < 1) {
				return a + ab * v + ac * w;
			}
		}

		Vector3 nearestPoint = NearestPointOnSegment(point, a, b);
		foreach (Vector3 pointOnEdge in new Vector3[] { NearestPointOnSegment(point, b, c), NearestPointOnSegment(point, c, a) }) {
			if (Vector3.Distance(point, pointOnEdge) < Vector3.Distance(point, nearestPoint)) {
				nearestPoint = pointOnEdge;
			}
		}
		return nearestPoint;
	}

	/// <summary>
	/// Gives the end itself when the nearest point is an end, so vertices compare equal.
	/// </summary>
	static Vector3 NearestPointOnSegment(Vector3 point, Vector3 a, Vector3 b) {
		Vector3 ab = b - a;
		float lengthSquared = Vector3.Dot(ab, ab);
		float t = lengthSquared == 0 ? 0 : Vector3.Dot(point - a, ab) / lengthSquared;
		if (t <= 0) {
			return a;
		}
		if (t >= 1) {
			return b;
		}
		return a + ab * t;
	}
}
