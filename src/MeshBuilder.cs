/*
 * Callers fill the public vertex lists and add triangles by vertex index, then call CreateMesh.
 * Vertices go in before triangles so the indices refer to them. Normals, UVs and colours are set
 * only when non-empty, so when used they must hold one entry per vertex. Bounds are recomputed at
 * the end.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Collects vertex data and triangles, then makes a Mesh of them.
/// </summary>
public class MeshBuilder {
	public List<Vector3> Vertices = new List<Vector3>();
	public List<Vector3> Normals = new List<Vector3>();
	public List<Vector2> UVs = new List<Vector2>();
	public List<Color> Colors = new List<Color>();
	private List<int> mIndices = new List<int>();

	public void AddTriangle(int a, int b, int c) {
		mIndices.Add(a);
		mIndices.Add(b);
		mIndices.Add(c);
	}

	public Mesh CreateMesh() {
		Mesh mesh = new Mesh();
		mesh.vertices = Vertices.ToArray();
		mesh.triangles = mIndices.ToArray();
		if (Normals.Count > 0) mesh.normals = Normals.ToArray();
		if (UVs.Count > 0) mesh.uv = UVs.ToArray();
		if (Colors.Count > 0) mesh.colors = Colors.ToArray();
		mesh.RecalculateBounds();
		return mesh;
	}
}
