/*
 * Builds and reshapes the vertical walls under a terrain strip, one on each side of its width.
 * Init creates a fixed mesh of PATHSEGMENTS quads per side, eight vertices per segment.
 * ResetByPathVertices then moves those vertices beneath the given path points and sets UVs from
 * path distance. TerrainScript calls Init first and later passes its own path arrays to
 * ResetByPathVertices.
 */
using UnityEngine;

public class TerrainBaseScript : MonoBehaviour {
	
	private MeshFilter mMeshFilter;

    /// <summary>
    /// Each wall is inset 0.15 from the terrain edge, so with WIDTH 2 the walls stand at z = -0.85
    /// and 0.85.
    /// </summary>
    private static readonly float OFFSET_Z = 0.15f;
    private static readonly float HEIGHT = 20.0f;
	/// <summary>
	/// One unit of u per 20 units of path distance.
	/// </summary>
	private static readonly float UVRATIO = 1.0f / HEIGHT;
    /// <summary>
    /// Static, so the rebase point for u is shared by every wall instance and persists between
    /// calls.
    /// </summary>
    private static float mUOriginal = 0.0f;

    public void Init(){
		mMeshFilter = GetComponent<MeshFilter>();
		MeshBuilder meshBuilder = new MeshBuilder();
		
		for(int i = 0;i< TerrainScript.PATHSEGMENTS;i++){
			// Positions here only fix the vertex count and triangle order. ResetByPathVertices
			// overwrites every vertex and UV and keeps this layout: near-side four, then far-side
			// four, per segment.
			float x = 0.2f;
			
			// border 1
			meshBuilder.Vertices.Add(new Vector3(i * x, - i * x,
			        - TerrainScript.WIDTH / 2.0f + OFFSET_Z));
			
			meshBuilder.Vertices.Add(new Vector3(i*x, 0.0f,
			                                     - TerrainScript.WIDTH / 2.0f + OFFSET_Z));
			
			meshBuilder.Vertices.Add(new Vector3((i+1)*x, 0.0f,
			                                     - TerrainScript.WIDTH / 2.0f + OFFSET_Z));
			
			meshBuilder.Vertices.Add(new Vector3((i+1)*x, - i * x,
			        - TerrainScript.WIDTH / 2.0f + OFFSET_Z));
			
			meshBuilder.UVs.Add(new Vector2(i*x*UVRATIO, 0.0f));
			meshBuilder.UVs.Add(new Vector2(i*x*UVRATIO, 1.0f));
			meshBuilder.UVs.Add(new Vector2((i+1)*x*UVRATIO, 1.0f));
			meshBuilder.UVs.Add(new Vector2((i+1)*x*UVRATIO, 0.0f));
		
			meshBuilder.Normals.Add(Vector3.back);
			meshBuilder.Normals.Add(Vector3.back);
			meshBuilder.Normals.Add(Vector3.back);
			meshBuilder.Normals.Add(Vector3.back);
		
			int vi = meshBuilder.Vertices.Count - 4;
			meshBuilder.AddTriangle(vi, vi + 1, vi + 2);
			meshBuilder.AddTriangle(vi, vi + 2, vi + 3);
		
			// border 2
			meshBuilder.Vertices.Add(new Vector3(i * x, - i * x, 
				TerrainScript.WIDTH / 2.0f - OFFSET_Z));
			
			meshBuilder.Vertices.Add(new Vector3(i * x, 0.0f,
				TerrainScript.WIDTH / 2.0f - OFFSET_Z));
			
			meshBuilder.Vertices.Add(new Vector3((i+1) * x, 0, 
				TerrainScript.WIDTH / 2.0f - OFFSET_Z));
			
			meshBuilder.Vertices.Add(new Vector3((i+1) * x, - i * x, 
				TerrainScript.WIDTH / 2.0f - OFFSET_Z));
			
			meshBuilder.UVs.Add(new Vector2(i * x * UVRATIO, 0.0f));
			meshBuilder.UVs.Add(new Vector2(i * x * UVRATIO, 1.0f));
			meshBuilder.UVs.Add(new Vector2((i+1) * x * UVRATIO, 1.0f));
			meshBuilder.UVs.Add(new Vector2((i+1) * x * UVRATIO, 0.0f));
		
			meshBuilder.Normals.Add(Vector3.forward);
			meshBuilder.Normals.Add(Vector3.forward);
			meshBuilder.Normals.Add(Vector3.forward);
			meshBuilder.Normals.Add(Vector3.forward);
		
			int vi2 = meshBuilder.Vertices.Count - 4;
			// Winding is reversed on the far wall so its triangles face forward, matching its
			// normals.
			meshBuilder.AddTriangle(vi2, vi2 + 2, vi2 + 1);
			meshBuilder.AddTriangle(vi2, vi2+3, vi2+2);
		}		

		mMeshFilter.sharedMesh = meshBuilder.CreateMesh();
	}

	public void ResetByPathVertices(Vector2[] pathVertices, float[] pathDistances){
		Mesh mesh = mMeshFilter.sharedMesh;
		
		Vector3[] vertices = mesh.vertices;
        Vector2[] uv = mesh.uv;

        int offsetIndex = 0;

        for (int i = 0; i < TerrainScript.PATHSEGMENTS; i++)
        {
            // Corners run bottom-start, top-start, top-end, bottom-end, with the bottom HEIGHT
            // (20) below each path point; entry i*2 is the segment's start and i*2+1 its end.
            vertices[offsetIndex] = new Vector3(pathVertices[i * 2].x, pathVertices[i * 2].y - HEIGHT, -TerrainScript.WIDTH / 2.0f + OFFSET_Z);
            vertices[offsetIndex + 1] = new Vector3(pathVertices[i * 2].x, pathVertices[i * 2].y, -TerrainScript.WIDTH / 2.0f + OFFSET_Z);
            vertices[offsetIndex + 2] = new Vector3(pathVertices[i * 2 + 1].x, pathVertices[i * 2 + 1].y, -TerrainScript.WIDTH / 2.0f + OFFSET_Z);
            vertices[offsetIndex + 3] = new Vector3(pathVertices[i * 2 + 1].x, pathVertices[i * 2 + 1].y - HEIGHT, -TerrainScript.WIDTH / 2.0f + OFFSET_Z);
            vertices[offsetIndex + 4] = new Vector3(pathVertices[i * 2].x, pathVertices[i * 2].y - HEIGHT, TerrainScript.WIDTH / 2.0f - OFFSET_Z);
            vertices[offsetIndex + 5] = new Vector3(pathVertices[i * 2].x, pathVertices[i * 2].y, TerrainScript.WIDTH / 2.0f - OFFSET_Z);
            vertices[offsetIndex + 6] = new Vector3(pathVertices[i * 2 + 1].x, pathVertices[i * 2 + 1].y, TerrainScript.WIDTH / 2.0f - OFFSET_Z);
            vertices[offsetIndex + 7] = new Vector3(pathVertices[i * 2 + 1].x, pathVertices[i * 2 + 1].y - HEIGHT, TerrainScript.WIDTH / 2.0f - OFFSET_Z);

            uv[offsetIndex] = new Vector2(pathDistances[i * 2] * UVRATIO, 0.0f);
            // v runs from 0 at the bottom to 4 at the top, so the texture repeats four times down
            // the 20-unit wall.
            uv[offsetIndex + 1] = new Vector2(pathDistances[i * 2] * UVRATIO, 4.0f);
            uv[offsetIndex + 2] = new Vector2(pathDistances[i * 2 + 1] * UVRATIO, 4.0f);
            uv[offsetIndex + 3] = new Vector2(pathDistances[i * 2 + 1] * UVRATIO, 0.0f);
            uv[offsetIndex + 4] = new Vector2(pathDistances[i * 2] * UVRATIO, 0.0f);
            uv[offsetIndex + 5] = new Vector2(pathDistances[i * 2] * UVRATIO, 4.0f);
            uv[offsetIndex + 6] = new Vector2(pathDistances[i * 2 + 1] * UVRATIO, 4.0f);
            uv[offsetIndex + 7] = new Vector2(pathDistances[i * 2 + 1] * UVRATIO, 0.0f);
            
            // For the segment's start (j = 0) and end (j = 1), u is taken relative to the static
            // rebase point and written to both the near and far corners of that edge.
            for (int j = 0; j < 2; j++ )
            {
                float uValue = uv[offsetIndex + 2 * j].x;
                // With the point at 0, a distance of 170 gives u 8.5. A distance of 190 gives 9
                // and moves the point to 9.5, and a following 192 gives 0.1.
                if (uValue - mUOriginal > 9.0f)
                {
                    mUOriginal = uValue;
                    uValue = 9.0f;
                }
                else
                {
                    uValue -= mUOriginal;
                }
                uv[offsetIndex + 2 * j] = new Vector2(uValue, uv[offsetIndex + 2 * j].y);
                uv[offsetIndex + 2 * j + 1] = new Vector2(uValue, uv[offsetIndex + 2 * j + 1].y);
                uv[offsetIndex + 4 + 2 * j] = new Vector2(uValue, uv[offsetIndex + 2 * j].y);
                uv[offsetIndex + 4 + 2 * j + 1] = new Vector2(uValue, uv[offsetIndex + 2 * j + 1].y);
            }

            offsetIndex += 8;
        }
		
		mesh.vertices = vertices;
        mesh.uv = uv;
		
		// Bounds must follow the moved vertices or the wall may be culled while on screen.
		mesh.RecalculateBounds();
	}
}
