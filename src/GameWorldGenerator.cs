/*
 * Streams a level's terrain, cave ceiling, bridges, coins and oil pickups into the scene as the
 * camera moves right, using point lists read from the parser singleton. Start fills object pools.
 * Each Update widens the camera's x range by 5 units on both sides. The first pass scans every
 * list from its beginning for items in that window. Later passes resume from stored indices and
 * append only what newly enters on the right. Each frame then deactivates pooled objects lying 35
 * or more units left of the window, returning them for reuse. Create methods take an inactive
 * pooled object, or instantiate one when the pool is exhausted.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GameWorldGenerator : MonoBehaviour {
	public GameObject polygonPrefab;
	public GameObject bridgePartPrefab;
	public GameObject coinPrefab;
	public GameObject oilPrefab;
	public GameObject cameraObj;
	public float viewMinX;
	public float viewMaxX;
	/// <summary>
	/// Source of all geometry and pickup positions; each list is indexed in step with its companion
	/// distance, angle or value list.
	/// </summary>
	private SvgParser mParser;
	private SmoothCamera mCamera;
	/// <summary>
	/// Index of the next unused path vertex; the incremental pass resumes terrain creation from
	/// here.
	/// </summary>
	private int mVerticesMaxIndex;
	private int mCaveTopVerticesMaxIndex;
	private bool mHasTerrain;
	private int terrainPoolCount = 8;
	private int bridgePartPoolCount = 10;
	private int coinPoolCount = 20;
	private int oilPoolCount = 5;
	private float mBridgePartWidth;
	/// <summary>
	/// Index of the last bridge's start point; bridges take two entries each, so -2 makes the first
	/// incremental scan begin at 0.
	/// </summary>
	public int mBridgeIndex = -2;
	/// <summary>
	/// Last coin index placed; -1 makes the incremental scan begin at 0.
	/// </summary>
	public int mCoinIndex = -1;
	public int mOilIndex = -1;
	List<GameObject> mTerrainList = new List<GameObject>();
	List<GameObject> mCaveTopList = new List<GameObject>();
	List<GameObject> mPolygonList = new List<GameObject>();
	List<GameObject> mBridgePartList = new List<GameObject>();
	List<GameObject> mCoinList = new List<GameObject>();
	List<GameObject> mOilList = new List<GameObject>();

	void Start () {
		// Both lookups assume the parser has already loaded the map and the camera object carries
		// a SmoothCamera.
		mParser = SvgParser.instance;
		mCamera = cameraObj.GetComponent<SmoothCamera>();

		// terrainPool
		for ( int i = 0; i < terrainPoolCount; i++ ) {
			GameObject obj = MapsConfigLoader.instance.GetTerrainGameObject(RamData.selectedMapKey);
			TerrainScript terrainScript = obj.GetComponent<TerrainScript>();
			terrainScript.isCaveTop = false;
			terrainScript.Init();
			obj.transform.parent = transform;
			obj.SetActive(false);
			mTerrainList.Add(obj);
		}
				
		// caveTopPool
		if( mParser.caveTopVertices.Count > 0 ){
			for ( int i = 0; i < terrainPoolCount; i++ ) {
				GameObject obj = MapsConfigLoader.instance.GetTerrainGameObject(RamData.selectedMapKey);
				TerrainScript terrainScript = obj.GetComponent<TerrainScript>();
				terrainScript.isCaveTop = true;
				terrainScript.Init();
				obj.transform.parent = transform;
				obj.SetActive(false);
				mCaveTopList.Add(obj);
			}
		}
		
		// bridgePartPool
		for ( int i = 0; i < bridgePartPoolCount; i++ ) {
			GameObject obj = Instantiate(bridgePartPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			obj.transform.parent = transform;
			obj.SetActive(false);
			mBridgePartList.Add(obj);
			// Every part comes from the same prefab, so the width of any one of them serves as the
			// spacing for bridge layout.
			mBridgePartWidth = obj.gameObject.transform.localScale.x;
		}
		
		// coinPool
		for ( int i = 0; i < coinPoolCount; i++ ) {
			GameObject obj = Instantiate(coinPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			obj.transform.parent = transform;
			obj.SetActive(false);
			mCoinList.Add(obj);
		}

		// oil
		for ( int i = 0; i < oilPoolCount; i++ ) {
			GameObject obj = Instantiate(oilPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			obj.transform.parent = transform;
			obj.SetActive(false);
			mOilList.Add(obj);
		}
	}
	
	void Update () {
		// Waits until the camera reports a non-empty visible range.
		if( mCamera.viewMaxX <= mCamera.viewMinX ){ return; }
		viewMinX = mCamera.viewMinX - 5;
		viewMaxX = mCamera.viewMaxX + 5;
		
		// 初始化
		if( !mHasTerrain ){
			for( int i = 0; i < mParser.pathVertices.Count; ){
				Vector2 startPos = mParser.pathVertices[i];
				Vector2 endPos = mParser.pathVertices[i+1];
				// A segment qualifies if it crosses the left edge or starts inside the window.
				// E.g. with a window of 10–40, a segment from 8 to 12 qualifies, while one from 2
				// to 6 is skipped by stepping two vertices.
				if( (startPos.x <= viewMinX && endPos.x >= viewMinX) || (startPos.x >= viewMinX && startPos.x <= viewMaxX) ){
					TerrainScript terrainScript = CreateTerrain ( i, false );
					// Advances past every vertex the chunk consumed, so the next chunk starts
					// where this one ended.
					i = i + terrainScript.verticesCount;
					mVerticesMaxIndex = i;
					// Stops once a chunk reaches past the right edge; later chunks are created
					// incrementally.
					if( terrainScript.end.x >= viewMaxX ){
						break;
					}
				}else{
					i = i + 2;
				}
			}
			
			for( int i = 0; i < mParser.caveTopVertices.Count; ){
				Vector2 startPos = mParser.caveTopVertices[i];
				Vector2 endPos = mParser.caveTopVertices[i+1];
				if( (startPos.x <= viewMinX && endPos.x >= viewMinX) || (startPos.x >= viewMinX && startPos.x <= viewMaxX) ){
					TerrainScript terrainScript = CreateTerrain ( i, true );
					i = i + terrainScript.verticesCount;
					mCaveTopVerticesMaxIndex = i;
					if( terrainScript.end.x >= viewMaxX ){
						break;
					}
				}else{
					i = i + 2;
				}
			}
			
			for( int i = 0; i < mParser.bridgeList.Count; i += 2 ){
				Vector2 startPos = mParser.bridgeList[i];
				Vector2 endPos = mParser.bridgeList[i+1];
				// Keeps any bridge overlapping the window at all, including one that starts left
				// of it.
				if( endPos.x >= viewMinX && startPos.x <= viewMaxX ){
					CreateBridge ( startPos, endPos );
					mBridgeIndex = i;
					if( endPos.x >= viewMaxX ){
						break;
					}
				}
			}
			
			for( int i = 0; i < mParser.coinList.Count; i++ ){
				Vector2 position = mParser.coinList[i];
				int value = mParser.coinValueList[i];
				if( position.x >= viewMinX && position.x <= viewMaxX ){
					CreateCoin( position, value );
					mCoinIndex = i;
				}else if( position.x > viewMaxX ){
					break;
				}
			}
			
			for( int i = 0; i < mParser.oilList.Count; i++ ){
				Vector2 position = mParser.oilList[i];
				if( position.x >= viewMinX && position.x <= viewMaxX ){
					CreateOil( position );
					mOilIndex = i;
				}else if( position.x > viewMaxX ){
					break;
				}
			}
			mHasTerrain = true;
		}else{   // 增量创建
			for( int i = mVerticesMaxIndex; i < mParser.pathVertices.Count; ){
				Vector2 position = mParser.pathVertices[i];
				// Only the first vertex of the next chunk is tested; a chunk that starts inside
				// the window is built in full.
				if( position.x <= viewMaxX ){
					TerrainScript terrainScript = CreateTerrain ( i, false ); 
					i = i + terrainScript.verticesCount;
					mVerticesMaxIndex = i;
					if( terrainScript.end.x >= viewMaxX ){
						break;
					}
				}else{
					break;
				}
			}
			
			for( int i = mCaveTopVerticesMaxIndex; i < mParser.caveTopVertices.Count; ){
				Vector2 position = mParser.caveTopVertices[i];
				if( position.x <= viewMaxX ){
					TerrainScript terrainScript = CreateTerrain ( i, true ); 
					i = i + terrainScript.verticesCount;
					mCaveTopVerticesMaxIndex = i;
					if( terrainScript.end.x >= viewMaxX ){
						break;
					}
				}else{
					break;
				}
			}
			
			// Resumes at the bridge after the last one built. Bridges that ended left of the
			// window are passed over without being built.
			for( int i = mBridgeIndex+2; i < mParser.bridgeList.Count; i += 2 ){
				Vector2 startPos = mParser.bridgeList[i];
				Vector2 endPos = mParser.bridgeList[i+1];
				if( endPos.x >= viewMinX && startPos.x <= viewMaxX ){
					CreateBridge( startPos, endPos );
					mBridgeIndex = i;
					if( endPos.x >= viewMaxX ){
						break;
					}
				}
			}
			
			for( int i = mCoinIndex+1; i < mParser.coinList.Count; i++ ){
				Vector2 position = mParser.coinList[i];
				int value = mParser.coinValueList[i];
				if( position.x >= viewMinX && position.x <= viewMaxX ){
					CreateCoin( position, value );
					mCoinIndex = i;
				}else if( position.x > viewMaxX ){
					break;
				}
			}
			
			for( int i = mOilIndex+1; i < mParser.oilList.Count; i++ ){
				Vector2 position = mParser.oilList[i];
				if( position.x >= viewMinX && position.x <= viewMaxX ){
					CreateOil( position );
					mOilIndex = i;
				}else if( position.x > viewMaxX ){
					break;
				}
			}
		}
		
		// cleanTerrain
		for ( int i = 0; i < mTerrainList.Count; i++ ) {
			GameObject obj = mTerrainList[i];
			if( obj.activeInHierarchy ){
				TerrainScript terrainScript = obj.GetComponent<TerrainScript>();
				// Example: with viewMinX 100, a chunk ending at x 60 is 40 units behind and is
				// released; one ending at 70 stays.
				if( viewMinX - terrainScript.end.x >= 35 ){
					obj.SetActive(false);
				}
			}
		}
		
		// cleanCaveTop
		for ( int i = 0; i < mCaveTopList.Count; i++ ) {
			GameObject obj = mCaveTopList[i];
			if( obj.activeInHierarchy ){
				TerrainScript terrainScript = obj.GetComponent<TerrainScript>();
				if( viewMinX - terrainScript.end.x >= 35 ){
					obj.SetActive(false);
				}
			}
		}
		
		// cleanBridgePart
		for ( int i = 0; i < mBridgePartList.Count; i++ ) {
			GameObject obj = mBridgePartList[i];
			if( obj.activeInHierarchy ){
				// Before a part returns to the pool, the state CreateBridge gave the anchored last
				// part is undone: it is shown again, its collider re-enabled and its body made
				// non-kinematic.
				if( viewMinX - obj.rigidbody.position.x >= 35 ){
					obj.gameObject.GetComponent<BridgePartScript>().Show();
					obj.collider.enabled = true;
					obj.rigidbody.isKinematic = false;
					
					// 固定桥和桥之间的关节
					Destroy(obj.GetComponent<HingeJoint>());
					obj.SetActive(false);
				}
			}
		}
		
		// cleanCoin
		for ( int i = 0; i < mCoinList.Count; i++ ) {
			GameObject obj = mCoinList[i];
			if( obj.activeInHierarchy ){
				if( viewMinX - obj.transform.position.x >= 35 ){
					obj.SetActive(false);
				}
			}
		}
		
		// cleanOil
		for ( int i = 0; i < mOilList.Count; i++ ) {
			GameObject obj = mOilList[i];
			if( obj.activeInHierarchy ){
				if( viewMinX - obj.transform.position.x >= 35 ){
					obj.SetActive(false);
				}
			}
		}
	}
	
	// 创建Terrain
	private TerrainScript CreateTerrain ( int startIndex, bool isCaveTop ){
		List<GameObject> list = isCaveTop ? mCaveTopList : mTerrainList;
		GameObject obj = null;
		TerrainScript terrainScript = null;
		int verticesCount = 0;
		for ( int i = 0; i < list.Count; i++ ) {
			if( !list[i].activeInHierarchy ){
				obj = list[i];
				terrainScript = obj.GetComponent<TerrainScript>();
				break;
			}
		}
		if( obj == null ){
			obj = MapsConfigLoader.instance.GetTerrainGameObject(RamData.selectedMapKey);
			terrainScript = obj.GetComponent<TerrainScript>();
			// A new instance gets the same setup as those made in Start.
			terrainScript.isCaveTop = isCaveTop;
			terrainScript.Init();
			obj.transform.parent = transform;
			obj.SetActive(false);
			list.Add(obj);
		}

		if( isCaveTop ){
			for ( int j = 0; j < terrainScript.pathVertices.Length; j++ ){
				if( (j + startIndex) < mParser.caveTopVertices.Count ){
					verticesCount++;
					terrainScript.pathVertices[j] = mParser.caveTopVertices[j + startIndex];
					terrainScript.pathDistances[j] = mParser.caveTopVerticesDistances[j + startIndex];
					terrainScript.pathAngles[j] = mParser.caveTopAngles[j + startIndex];
				}
			}
		}else{
			for ( int j = 0; j < terrainScript.pathVertices.Length; j++ ){
				if( (j + startIndex) < mParser.pathVertices.Count ){
					verticesCount++;
					terrainScript.pathVertices[j] = mParser.pathVertices[j + startIndex];
					terrainScript.pathDistances[j] = mParser.pathVerticesDistances[j + startIndex];
					terrainScript.pathAngles[j] = mParser.pathAngles[j + startIndex];
				}
			}
		}

		// Slots beyond verticesCount keep the values from the chunk's previous use; the count
		// tells ResetByPathVertices how many are current.
		terrainScript.verticesCount = verticesCount;
		terrainScript.ResetByPathVertices();
		terrainScript.gameObject.SetActive(true);
		return terrainScript;
	}
	
	// 创建Bridge
	private void CreateBridge( Vector2 start, Vector2 end ){ 
		float distance = Vector2.Distance( start, end);
		int count = Mathf.CeilToInt(distance / mBridgePartWidth)+1;
	
		Rigidbody lastPartBody = null;
		for( int i = 0; i < count; i++ ){
			GameObject obj = GetUnusedBridgePart();
			obj.rigidbody.isKinematic = false;
			obj.gameObject.collider.enabled = true;
			obj.transform.position = new Vector3( start.x+(i+0.5f)*mBridgePartWidth, start.y, 0);
			obj.transform.localEulerAngles = new Vector3( 0, 0, 0 );
			
			HingeJoint joint = obj.AddComponent<HingeJoint>(); 
			joint.anchor = new Vector3(-0.5f, 0, 0);
			joint.axis = new Vector3(0, 0, 1);
			// Each part hinges to the previous one. The first part's connectedBody is null, which
			// in Unity pins it to a fixed point in the world.
			joint.connectedBody = lastPartBody;
			joint.useSpring = true;
			JointSpring spring = joint.spring;
			spring.spring = 1;
			joint.spring = spring;
			
			lastPartBody = obj.rigidbody;
			obj.SetActive(true);
		}
		// The final part becomes an invisible, collider-less kinematic anchor placed just past
		// end, holding the far end of the chain.
		lastPartBody.isKinematic = true;
		lastPartBody.gameObject.transform.position = new Vector3(end.x + 0.5f*mBridgePartWidth, end.y, 0);
		lastPartBody.gameObject.GetComponent<BridgePartScript>().Hide();
		lastPartBody.gameObject.collider.enabled = false;
	}
	
	// 获取可用棒节
	private GameObject GetUnusedBridgePart(){
		GameObject obj = null;
		for ( int i = 0; i < mBridgePartList.Count; i++ ) {
			if( !mBridgePartList[i].activeInHierarchy ){
				obj = mBridgePartList[i];
				break;
			}
		}
		if( obj == null ){
			obj = Instantiate(bridgePartPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			obj.transform.parent = transform;
			mBridgePartList.Add(obj);
		}
		return obj;
	}
	
	// 获取可用Coin
	private void CreateCoin( Vector2 position, int value ){
		GameObject obj = null;
		for ( int i = 0; i < mCoinList.Count; i++ ) {
			if( !mCoinList[i].activeInHierarchy ){
				obj = mCoinList[i];
				break;
			}
		}
		if( obj == null ){
			obj = Instantiate(coinPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			obj.transform.parent = transform;
			mCoinList.Add(obj);
		}
		// Position and value are applied before Reset so the coin starts from its new state.
		obj.transform.position = new Vector3(position.x, position.y, 0);
		obj.SetActive(true);
		CoinScript s = obj.GetComponent<CoinScript>();
		s.value = value;
		s.Reset();
	}
	
	// 获取可用Oil
	private void CreateOil( Vector2 position ){
		GameObject obj = null;
		for ( int i = 0; i < mOilList.Count; i++ ) {
			if( !mOilList[i].activeInHierarchy ){
				obj = mOilList[i];
				break;
			}
		}
		if( obj == null ){
			obj = Instantiate(oilPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			obj.transform.parent = transform;
			mOilList.Add(obj);
		}
		obj.transform.position = new Vector3(position.x, position.y, 0);
		obj.SetActive(true);
		OilScript s = obj.GetComponent<OilScript>();
		s.Reset();
	}
}
