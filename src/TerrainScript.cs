/*
 * Generates a terrain strip from a path of point pairs. A cross-section profile with rounded top
 * edges and tall sides is swept along PATHSEGMENTS segments, with one flat quad per segment for
 * collision. Init builds the profile and both meshes. Callers then fill the arrays returned by
 * pathVertices, pathDistances and pathAngles and call ResetByPathVertices, which moves every
 * vertex and passes points and distances on to the child walls when present. Setting isCaveTop
 * before Init mirrors the profile upside down.
 */
using UnityEngine;
using System.Collections.Generic;

public class TerrainScript : MonoBehaviour
{

    public static readonly float WIDTH = 2.0f;
    public static readonly float HEIGHT = 200.0f;//200
    public static readonly float RADIUS = 0.1f;
    public static readonly int EDGE_SEGMENTS = 3;
    /// <summary>
    /// Each segment uses two path entries, so the path arrays hold 80 items.
    /// </summary>
    public static readonly int PATHSEGMENTS = 40;

    private float mURatio;

    private int mVerticesCount;

    public Vector2[] pathVertices
    {
        get { return mPathVertices; }
    }

    public float[] pathDistances
    {
        get { return mPathDistances; }
    }


    public float[] pathAngles
    {
        get { return mPathAngles; }
    }

    public Vector2 start
    {
        get { return mPathVertices[0]; }
    }

    public Vector2 end
    {
        // verticesCount must be between 1 and PATHSEGMENTS * 2, or this index falls outside the
        // array.
        get { return mPathVertices[mVerticesCount - 1]; }
    }

    public int verticesCount
    {
        get { return mVerticesCount; }
        set { mVerticesCount = value; }
    }

    public bool isCaveTop
    {
        set { mIsCaveTop = value; }
    }
  
    private MeshFilter mMeshFilter;
    private MeshCollider mCollider;
    private bool mIsCaveTop;
    private TerrainBaseScript mBase;

    private List<Vector3> mTangentFace = new List<Vector3>();
    private List<Vector3> mNormals = new List<Vector3>();
    private List<Color> mColors = new List<Color>();

    private List<float> mVList = new List<float>();
    private Vector2[] mPathVertices = new Vector2[PATHSEGMENTS * 2];

    private float[] mPathDistances = new float[PATHSEGMENTS * 2];
    private float[] mPathAngles = new float[PATHSEGMENTS * 2];

    public void Init()
    {
        mMeshFilter = GetComponent<MeshFilter>();
        mCollider = GetComponent<MeshCollider>();

        // sign mirrors every profile y for the cave top, so its sides reach up instead of down.
        int sign = mIsCaveTop ? -1 : 1;

        // The profile lies in the y-z plane across the width: a point HEIGHT below one edge, the
        // top of the straight side at RADIUS + 0.5 down, a quarter arc at each top edge, and a
        // point HEIGHT below the far edge, for 11 points in all.
        mTangentFace.Add(new Vector3(0.0f, -HEIGHT * sign, -WIDTH / 2.0f));
        mNormals.Add(Vector3.back);
        // Alpha is 0 on the side points and 1 on the arc points, so vertex color fades between the
        // rounded edges and the sides.
        mColors.Add(new Color(1.0f, 1.0f, 1.0f, 0.0f));

        mTangentFace.Add(new Vector3(0.0f, (-RADIUS - 0.5f) * sign, -WIDTH / 2.0f));
        mNormals.Add(Vector3.back);
        mColors.Add(new Color(1.0f, 1.0f, 1.0f, 0.0f));

        for (int i = 0; i <= EDGE_SEGMENTS; i++)
        {
            // With sign 1 this arc runs from 0 to 90 degrees: at 0 the point is (0, -0.1, -1), on
            // the side, and at 90 it is (0, 0, -0.9), on the top. The normal turns from back to up
            // over the same angle.
            float radian = sign * i * Mathf.PI * 0.5f / EDGE_SEGMENTS;
            Vector3 pCenter = new Vector3(0, -RADIUS * sign, -WIDTH / 2.0f + RADIUS);
            Vector3 vertex = new Vector3(0, Mathf.Sin(radian), -Mathf.Cos(radian)) * RADIUS + pCenter;
            mTangentFace.Add(vertex);
            mNormals.Add(Quaternion.Euler(radian * Mathf.Rad2Deg, 0, 0) * Vector3.back);
            mColors.Add(new Color(1.0f, 1.0f, 1.0f, 1.0f));
        }

        for (int i = 0; i <= EDGE_SEGMENTS; i++)
        {
            // The second arc continues from 90 to 180 degrees around the far edge's center; the
            // strip between the two arcs is the flat top at y = 0.
            float radian = sign * (Mathf.PI * 0.5f + i * Mathf.PI * 0.5f / EDGE_SEGMENTS);
            Vector3 pCenter = new Vector3(0, -RADIUS * sign, WIDTH / 2.0f - RADIUS);
            Vector3 vertex = new Vector3(0, Mathf.Sin(radian), -Mathf.Cos(radian)) * RADIUS + pCenter;
            mTangentFace.Add(vertex);
            mNormals.Add(Quaternion.Euler(radian * Mathf.Rad2Deg, 0, 0) * Vector3.back);
            mColors.Add(new Color(1.0f, 1.0f, 1.0f, 1.0f));
        }

        mTangentFace.Add(new Vector3(0.0f, -HEIGHT * sign, WIDTH / 2.0f));
        mNormals.Add(Vector3.forward);
        mColors.Add(new Color(1.0f, 1.0f, 1.0f, 0.0f));
        
        MeshBuilder meshBuilder = new MeshBuilder();
        MeshBuilder colliderMeshBuilder = new MeshBuilder();
        for (int i = 0; i < PATHSEGMENTS; i++)
        {
            float x = 0.2f;
            // Each adjacent profile pair becomes one quad per segment: 10 strips by 40 segments
            // give 400 quads and 1600 vertices, in the same order ResetByPathVertices rewrites
            // them.
            for (int j = 0; j < mTangentFace.Count - 1; j++)
            {
                meshBuilder.Vertices.Add(mTangentFace[j] + new Vector3(i * x, 0.0f, 0.0f));
                meshBuilder.Vertices.Add(mTangentFace[j + 1] + new Vector3(i * x, 0.0f, 0.0f));
                meshBuilder.Vertices.Add(mTangentFace[j + 1] + new Vector3(i * x + x, 0.0f, 0.0f));
                meshBuilder.Vertices.Add(mTangentFace[j] + new Vector3(i * x + x, 0.0f, 0.0f));

                meshBuilder.Normals.Add(mNormals[j]);
                meshBuilder.Normals.Add(mNormals[j + 1]);
                meshBuilder.Normals.Add(mNormals[j + 1]);
                meshBuilder.Normals.Add(mNormals[j]);

                meshBuilder.Colors.Add(mColors[j]);
                meshBuilder.Colors.Add(mColors[j + 1]);
                meshBuilder.Colors.Add(mColors[j + 1]);
                meshBuilder.Colors.Add(mColors[j]);

                int vi = meshBuilder.Vertices.Count - 4;

                // Mirroring the profile in y flips the triangles' facing, so the vertex order is
                // swapped to undo it.
                if (mIsCaveTop)
                {
                    meshBuilder.AddTriangle(vi, vi + 2, vi + 1);
                    meshBuilder.AddTriangle(vi, vi + 3, vi + 2);
                }
                else
                {
                    meshBuilder.AddTriangle(vi, vi + 1, vi + 2);
                    meshBuilder.AddTriangle(vi, vi + 2, vi + 3);
                }
            }
            // The collider is a flat quad across the full width at path height, with no sides or
            // rounded edges.
            colliderMeshBuilder.Vertices.Add(new Vector3(i * x, 0.0f, -WIDTH / 2.0f));
            colliderMeshBuilder.Vertices.Add(new Vector3(i * x, 0.0f, WIDTH / 2.0f));
            colliderMeshBuilder.Vertices.Add(new Vector3((i + 1) * x, 0.0f, WIDTH / 2.0f));
            colliderMeshBuilder.Vertices.Add(new Vector3((i + 1) * x, 0.0f, -WIDTH / 2.0f));

            // collider
            int colliderVi = colliderMeshBuilder.Vertices.Count - 4;
			
				if (mIsCaveTop)
				{
					colliderMeshBuilder.AddTriangle(colliderVi, colliderVi+2, colliderVi+1);
					colliderMeshBuilder.AddTriangle(colliderVi, colliderVi+3, colliderVi+2);
				}
				else
				{
					colliderMeshBuilder.AddTriangle(colliderVi, colliderVi+1, colliderVi+2);
					colliderMeshBuilder.AddTriangle(colliderVi, colliderVi+2, colliderVi+3);				
				}


        }

        mMeshFilter.sharedMesh = meshBuilder.CreateMesh();
        mCollider.sharedMesh = colliderMeshBuilder.CreateMesh();
        // Ground pieces carry their walls on a child; the cave top has none.
        mBase = mIsCaveTop ? null : GetComponentInChildren<TerrainBaseScript>();
        if (mBase != null) mBase.Init();
    }

    public void ResetByPathVertices()
    {

        Mesh mesh = mMeshFilter.sharedMesh;
        Mesh colliderMesh = mCollider.sharedMesh;

        Vector3[] vertices = mesh.vertices;
        Vector3[] normals = mesh.normals;
        Color[] colors = mesh.colors;

        Vector3[] colliderVertices = colliderMesh.vertices;

        int index = 0;
        int colliderIndex = 0;

        for (int i = 0; i < PATHSEGMENTS; i++)
        {
            for (int j = 0; j < mTangentFace.Count - 1; j++)
            {
                // Each profile point is shifted to the segment's start (i*2) and end (i*2+1) path
                // points; the profile itself is not rotated, only the normals are.
                vertices[index] = mTangentFace[j] + new Vector3(mPathVertices[i * 2].x, mPathVertices[i * 2].y, 0.0f);
                vertices[index + 1] = mTangentFace[j + 1] + new Vector3(mPathVertices[i * 2].x, mPathVertices[i * 2].y, 0.0f);
                vertices[index + 2] = mTangentFace[j + 1] + new Vector3(mPathVertices[i * 2 + 1].x, mPathVertices[i * 2 + 1].y, 0.0f);
                vertices[index + 3] = mTangentFace[j] + new Vector3(mPathVertices[i * 2 + 1].x, mPathVertices[i * 2 + 1].y, 0.0f);

                // Quaternion.Euler reads path angles as degrees about z: at 90, a back normal is
                // unchanged while an up normal becomes (-1, 0, 0).
                normals[index + 0] = Quaternion.Euler(0, 0, mPathAngles[i * 2]) * mNormals[j];
                normals[index + 1] = Quaternion.Euler(0, 0, mPathAngles[i * 2]) * mNormals[j + 1];
                normals[index + 2] = Quaternion.Euler(0, 0, mPathAngles[i * 2 + 1]) * mNormals[j + 1];
                normals[index + 3] = Quaternion.Euler(0, 0, mPathAngles[i * 2 + 1]) * mNormals[j];

                colors[index + 0] = mColors[j];
                colors[index + 1] = mColors[j + 1];
                colors[index + 2] = mColors[j + 1];
                colors[index + 3] = mColors[j];

                index += 4;
            }

            colliderVertices[colliderIndex] = new Vector3(mPathVertices[i * 2].x, mPathVertices[i * 2].y, -WIDTH / 2.0f);
            colliderVertices[colliderIndex + 1] = new Vector3(mPathVertices[i * 2].x, mPathVertices[i * 2].y, WIDTH / 2.0f);
            colliderVertices[colliderIndex + 2] = new Vector3(mPathVertices[i * 2 + 1].x, mPathVertices[i * 2 + 1].y, WIDTH / 2.0f);
            colliderVertices[colliderIndex + 3] = new Vector3(mPathVertices[i * 2 + 1].x, mPathVertices[i * 2 + 1].y, -WIDTH / 2.0f);

            colliderIndex += 4;
        }

        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.colors = colors;

        // Only the visual mesh gets new bounds; the collider is re-cooked by reassigning its mesh.
        mesh.RecalculateBounds();

        colliderMesh.vertices = colliderVertices;
        // Clearing first makes the next assignment a real change, so the collider rebuilds from
        // the edited vertices.
        mCollider.sharedMesh = null;
        mCollider.sharedMesh = colliderMesh;
        // Like the loops above, the walls read all PATHSEGMENTS * 2 entries regardless of
        // verticesCount.
        if (mBase != null) mBase.ResetByPathVertices(mPathVertices, mPathDistances);
    }
}
