/*
 * Renders one frame of a target into a private render texture on demand. The camera stays off
 * until TakeSnapshot centers it on the target and enables it. After the render, OnPostRender hands
 * the texture to the callback, and the next Update turns the camera off again.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class SnapshotScript : MonoBehaviour {

	public delegate void SnapshotEvent(Texture r);

	public int texWidth = 320;
	public int texHeight = 320;

	private RenderTexture mRenderTexture;

	SnapshotEvent OnSnapshotReady;

	private bool mStop;

	public GameObject target{
		set{
			mTarget = value;
		}
	}
	private GameObject mTarget;
	
	void Start () {
		RenderTexture rt = new RenderTexture(texWidth, texHeight, 24, 
		                                     RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
		rt.antiAliasing = 8;
		rt.filterMode = FilterMode.Trilinear;
		mRenderTexture = rt;
        if (GetComponent<Camera>() != null)
		    GetComponent<Camera>().targetTexture = rt;
        if (GetComponent<Camera>() != null)
		    GetComponent<Camera>().enabled = false;
	}

	void OnDestroy(){
		Destroy(mRenderTexture);
	}

	void Update(){
        if (GetComponent<Camera>() != null)
		    if (mStop) GetComponent<Camera>().enabled = false;
	}

	void OnPostRender(){
		mStop = true;
		if (OnSnapshotReady != null) {
			OnSnapshotReady(mRenderTexture);
        }
    }

	public void TakeSnapshot(SnapshotEvent cb){
		// Moves the camera so the target sits at the view center at depth 3; target must be set
		// before this runs.
		Vector3 offset = mTarget.transform.position - camera.ViewportToWorldPoint(
			new Vector3(0.5f, 0.5f, 3f));
        transform.position += offset;
        OnSnapshotReady = cb;
		camera.enabled = true;
		mStop = false;
	}

}
