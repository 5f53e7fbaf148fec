/*
 * Builds a 3D track piece by sweeping a fixed cross-section profile along a 2D path, plus a
 * collider for the flat driving surface. Init creates both meshes once in a straight placeholder
 * layout, 40 segments of 0.2 units along x. ResetByPathVertices later moves those same vertices
 * onto the path held in pathVertices, pathAngles and pathDistances, which the caller fills before
 * each reset. Both methods must produce vertices in the same order, four per profile strip and
 * then four collider vertices per segment, so the reset can overwrite arrays in place without
 * rebuilding triangles.
 */
using UnityEngine;

public class TerrainScript1 : MonoBehaviour
{
    /// <summary>
    /// Width of the drivable top surface along z; the collider spans -WIDTH/2 to WIDTH/2.
    /// </summary>
    public static readonly float WIDTH = 2f;
    public static readonly float HEIGHT = 0.3f;
    public static readonly float RADIUS = 0.2f;
    public static readonly int EDGE_SEGMENTS= 8;
    /// <summary>
    /// Each segment has a start and an end entry in the path arrays, hence their PATHSEGMENTS * 2
    /// lengths.
    /// </summary>
    public static readonly int PATHSEGMENTS = 40;
	
	//encoding the texture coordinate

	private float mURatio;
	private float mStartV = 0.02f;
    private Vector2 mStart;
    private Vector2 mEnd;
    
	
	private int mVerticesCount ;
	private MeshFilter mMeshFilter;
	private MeshCollider mCollider;
	/// <summary>
	/// Profile points in the y-z plane with x = 0, read in pairs (k, k+1) that each form one strip
	/// of the sweep; mNormals and mVList hold the normal and texture V for the same index.
	/// </summary>
	private System.Collections.Generic.List<Vector3> mTangentFace = new System.Collections.Generic.List<Vector3>();
	private System.Collections.Generic.List<Vector3> mNormals = new System.Collections.Generic.List<Vector3>();
	private System.Collections.Generic.List<float> mVList = new System.Collections.Generic.List<float>();
	//the key vertices data for outliner
	private Vector2[] mPathVertices = new Vector2[PATHSEGMENTS * 2];

	/// <summary>
	/// Distance along the path for each entry, turned into texture U through mURatio.
	/// </summary>
	private float[] mPathDistances = new float[PATHSEGMENTS * 2];
	/// <summary>
	/// Rotation in degrees about z for each entry, applied to the profile normals in
	/// ResetByPathVertices.
	/// </summary>
	private float[] mPathAngles = new float[PATHSEGMENTS * 2];
	
	public Vector2[] pathVertices {
		get { return mPathVertices; }
	}
    public float[] pathDistances {
        get { return mPathDistances; }
    }
    public float[] pathAngles {
        get { return mPathAngles; }
    }
    //the start position of the terrain
    public Vector2 start { get { return mPathVertices[0]; } }
    //the end position of the terrain
    public Vector2 end { get { return mPathVertices[mVerticesCount - 1]; } }
	
	/// <summary>
	/// Set by the caller to the number of valid path entries; end reads entry verticesCount - 1, so
	/// it needs at least 1.
	/// </summary>
	public int verticesCount {
		get { 
			return this.mVerticesCount;
		}
		set { 
			this.mVerticesCount = value;
		}
	}
	
	public void Init()
	{	
        this.mMeshFilter = GetComponent<MeshFilter>();
        this.mCollider = GetComponent<MeshCollider>();
		// Maps world distance to texture U: 320/2048 = 0.15625, so one unit of track covers
		// 0.15625 of the texture width.
		this.mURatio = 320.0f/2048;
		
		// The 14 profile points form 7 strips: ground from z = -5 to -1.5, a slope up to the road
		// edge, the road top from z = -1 to 1, a drop back to y = -0.3, ground out to z = 6, a
		// wall up to y = 2.7 and a lip to z = 7. Points repeated at one position with different
		// normals give hard edges, and mVList runs from 0 to 1 across the profile. Each call
		// appends to these lists, so the vertex layout assumes one call.
		this.mTangentFace.Add(new Vector3(0f, -TerrainScript1.HEIGHT, -TerrainScript1.WIDTH/2f - 4));
		this.mNormals.Add(Vector3.up);
		this.mVList.Add(0f);
        
        this.mTangentFace.Add(new Vector3(0f, -TerrainScript1.HEIGHT, -TerrainScript1.WIDTH/2f - 0.5f));
        this.mNormals.Add(Vector3.up);
        this.mVList.Add(0.14f);
        
		this.mTangentFace.Add(new Vector3(0f, -TerrainScript1.HEIGHT, -TerrainScript1.WIDTH/2f - 0.5f));
		this.mNormals.Add(Vector3.up);
		this.mVList.Add(0.14f);
        
        
		this.mTangentFace.Add(new Vector3(0f, 0f, -TerrainScript1.WIDTH/2f));
		this.mNormals.Add(Vector3.back);
		this.mVList.Add(0.2f);
        
		this.mTangentFace.Add(new Vector3(0f, 0f, -TerrainScript1.WIDTH/2f));
		this.mNormals.Add(Vector3.up);
		this.mVList.Add(0.2f);

		this.mTangentFace.Add(new Vector3(0f, 0, TerrainScript1.WIDTH/2f));
		this.mNormals.Add(Vector3.up);
		this.mVList.Add(0.534f);
        
		this.mTangentFace.Add(new Vector3(0f, 0, TerrainScript1.WIDTH/2f));
		this.mNormals.Add(Vector3.forward);
		this.mVList.Add(0.534f);

		this.mTangentFace.Add(new Vector3(0f, -TerrainScript1.HEIGHT, TerrainScript1.WIDTH/2));
		this.mNormals.Add(Vector3.forward);
		this.mVList.Add(0.618f);

        this.mTangentFace.Add(new Vector3(0f, -TerrainScript1.HEIGHT, TerrainScript1.WIDTH/2));
        this.mNormals.Add(Vector3.up);
        this.mVList.Add(0.618f);

		this.mTangentFace.Add(new Vector3(0f, -TerrainScript1.HEIGHT, TerrainScript1.WIDTH/2 + 5));
		this.mNormals.Add(Vector3.up);
		this.mVList.Add(0.75f);

		this.mTangentFace.Add(new Vector3(0f, -TerrainScript1.HEIGHT, TerrainScript1.WIDTH/2 + 5));
		this.mNormals.Add(Vector3.up);
		this.mVList.Add(0.75f);
		
		this.mTangentFace.Add(new Vector3(0f, -TerrainScript1.HEIGHT + 3.0f, TerrainScript1.WIDTH/2 + 5));
		this.mNormals.Add(Vector3.back);
		this.mVList.Add(0.95f);
		
		this.mTangentFace.Add(new Vector3(0f, -TerrainScript1.HEIGHT + 3.0f, TerrainScript1.WIDTH/2 + 5));
		this.mNormals.Add(Vector3.back);
		this.mVList.Add(0.95f);
		
		this.mTangentFace.Add(new Vector3(0f, -TerrainScript1.HEIGHT + 3.2f, TerrainScript1.WIDTH/2 + 6));
		this.mNormals.Add(Vector3.up);
		this.mVList.Add(1f);

		// Sized to the profile point count and shared by all instances.
		TerrainScript1.sLastTangentFace = new Vector3[this.mTangentFace.Count];
		
		MeshBuilder tMeshBuilder = new MeshBuilder();
		MeshBuilder tColliderMeshBuilder = new MeshBuilder();


		for (int i = 0; i < TerrainScript1.PATHSEGMENTS; i++) {
			
			// Placeholder x offset of segment i; every segment is 0.2 long, so the initial strip
			// runs from x = 0 to 8.
			float tHeight = i * 0.2f;
			
			for (int k = 0; k < this.mTangentFace.Count; k += 2) {
				tMeshBuilder.Vertices.Add(this.mTangentFace[k] + new Vector3(tHeight, 0f, 0f));    //bottom left
				tMeshBuilder.Vertices.Add(this.mTangentFace[k+1] + new Vector3(tHeight, 0f, 0f));   //bottom right
				tMeshBuilder.Vertices.Add(this.mTangentFace[k+1] + new Vector3(tHeight + 0.2f, 0f, 0f));    //upper right
				tMeshBuilder.Vertices.Add(this.mTangentFace[k] + new Vector3(tHeight + 0.2f, 0f, 0f));    //upper left
				
				
				// U is the segment's x position times mURatio, the same rule ResetByPathVertices
				// applies to pathDistances.
				tMeshBuilder.UVs.Add(new Vector2(tHeight * this.mURatio, this.mVList[k]));
				tMeshBuilder.UVs.Add(new Vector2(tHeight * this.mURatio, this.mVList[k+1]));
				tMeshBuilder.UVs.Add(new Vector2((i+1) * 0.2f * this.mURatio, this.mVList[k+1]));
				tMeshBuilder.UVs.Add(new Vector2((i+1) * 0.2f * this.mURatio, this.mVList[k]));
				
				tMeshBuilder.Normals.Add(this.mNormals[k]);
				tMeshBuilder.Normals.Add(this.mNormals[k+1]);
				tMeshBuilder.Normals.Add(this.mNormals[k+1]);
				tMeshBuilder.Normals.Add(this.mNormals[k]);
				
				// Indexes of the four vertices just added; the two triangles split the quad along
				// its bottom-left to upper-right diagonal.
				int length = tMeshBuilder.Vertices.Count;
				
				
				tMeshBuilder.AddTriangle(length-4, length-3, length-2);
				tMeshBuilder.AddTriangle(length-4, length-2, length-1);
				
			}
			
			//collider
			
			tColliderMeshBuilder.Vertices.Add(new Vector3(tHeight, 0, -TerrainScript1.WIDTH/2));
			tColliderMeshBuilder.Vertices.Add(new Vector3(tHeight, 0, TerrainScript1.WIDTH/2));
			tColliderMeshBuilder.Vertices.Add(new Vector3((i+1) * 0.2f, 0, TerrainScript1.WIDTH/2));
			tColliderMeshBuilder.Vertices.Add(new Vector3((i+1) * 0.2f, 0, -TerrainScript1.WIDTH/2));
			
			// Collider quads use the same two-triangle split but cover only the road top, not the
			// ground, slopes or wall.
			int tLength = tColliderMeshBuilder.Vertices.Count;
			
			tColliderMeshBuilder.AddTriangle(tLength-4, tLength-3, tLength-2);
			tColliderMeshBuilder.AddTriangle(tLength-4, tLength-2, tLength-1);
			
			
		}
		
		// ResetByPathVertices later edits these same mesh objects through sharedMesh.
		this.mMeshFilter.sharedMesh = tMeshBuilder.CreateMesh();
		this.mCollider.sharedMesh = tColliderMeshBuilder.CreateMesh();

	}
	
	/// <summary>
	/// Requires Init to have run and the path arrays to be filled for all PATHSEGMENTS segments.
	/// Vertices are only translated by path points, so the profile keeps its upright orientation;
	/// only normals are rotated by pathAngles.
	/// </summary>
	public void ResetByPathVertices()
	{   
		//mesh for display
		Mesh tMesh = this.mMeshFilter.sharedMesh;
		Mesh tColliderMesh = this.mCollider.sharedMesh;
		
		// Mesh.vertices, normals and uv return copies, so the edited arrays are assigned back at
		// the end.
		Vector3[] tVertices = tMesh.vertices;
		Vector3[] tNormals = tMesh.normals;
		Vector2[] tUVs = tMesh.uv;
		
		//mesh for Collider
		Vector3[] tColllderVertices = tColliderMesh.vertices;
		
		// vPos and cPos walk the arrays in Init's order: 28 display vertices (7 strips × 4) and 4
		// collider vertices per segment.
		int vPos = 0;
		int cPos = 0;
		
		for (int i = 0; i < TerrainScript1.PATHSEGMENTS; i++) {
			
			for (int k = 0; k < this.mTangentFace.Count; k += 2) {
				// Segment i spans entries i*2 (start) and i*2+1 (end); a profile point (0, y, z)
				// becomes (px, y + py, z) for path entry (px, py).
				tVertices[vPos] 	= this.mTangentFace[k] + new Vector3(mPathVertices[i*2].x, mPathVertices[i*2].y, 0);    //bottom left
				tVertices[vPos+1]	= this.mTangentFace[k+1] + new Vector3(mPathVertices[i*2].x, mPathVertices[i*2].y, 0);   //bottom right
				tVertices[vPos+2]	= this.mTangentFace[k+1] + new Vector3(mPathVertices[i*2+1].x, mPathVertices[i*2+1].y, 0);    //upper right
				tVertices[vPos+3]	= this.mTangentFace[k] + new Vector3(mPathVertices[i*2+1].x, mPathVertices[i*2+1].y, 0);    //upper left
				
				// Quaternion.Euler takes degrees; rotating about z tilts the profile normals with
				// the path slope.
				tNormals[vPos]		= Quaternion.Euler(0, 0, mPathAngles[i*2]) * this.mNormals[k];
				tNormals[vPos+1]	= Quaternion.Euler(0, 0, mPathAngles[i*2]) * this.mNormals[k+1];
				tNormals[vPos+2]	= Quaternion.Euler(0, 0, mPathAngles[i*2+1]) * this.mNormals[k+1];
				tNormals[vPos+3]	= Quaternion.Euler(0, 0, mPathAngles[i*2+1]) * this.mNormals[k];
				
				// Using path distance rather than x keeps texture density even where the path
				// climbs steeply.
				tUVs[vPos] = new Vector2(mPathDistances[i*2] * this.mURatio, this.mVList[k]);
				tUVs[vPos+1] = new Vector2(mPathDistances[i*2] * this.mURatio, this.mVList[k+1]);
				tUVs[vPos+2] = new Vector2(mPathDistances[i*2+1] * this.mURatio, this.mVList[k+1]);
				tUVs[vPos+3] = new Vector2(mPathDistances[i*2+1] * this.mURatio, this.mVList[k]);
				
				vPos	+= 4;
			}
			
			tColllderVertices[cPos] 	= new Vector3(mPathVertices[i*2].x,mPathVertices[i*2].y, -TerrainScript1.WIDTH/2f);
			tColllderVertices[cPos+1]	= new Vector3(mPathVertices[i*2].x, mPathVertices[i*2].y,TerrainScript1.WIDTH/2f);
			tColllderVertices[cPos+2]	= new Vector3(mPathVertices[i*2 + 1].x,mPathVertices[i*2 + 1].y, TerrainScript1.WIDTH/2f);
			tColllderVertices[cPos+3]	= new Vector3(mPathVertices[i*2 + 1].x, mPathVertices[i*2 + 1].y,-TerrainScript1.WIDTH/2f);
			
			cPos += 4;
		}
		
		//reset vertices
		tMesh.vertices = tVertices;
		tMesh.uv = tUVs;
		tMesh.normals = tNormals;
		// Needed after moving vertices, otherwise culling would use the bounds of the straight
		// placeholder layout.
		tMesh.RecalculateBounds();
		
		tColliderMesh.vertices = tColllderVertices;
		// Reassigning the mesh re-cooks the collider.
		this.mCollider.sharedMesh = null;
		this.mCollider.sharedMesh = tColliderMesh;
	}
	
    
    private static Vector2 sLastPathVertex = new Vector2(0, 0);

    private static Vector3[] sLastTangentFace;
}
