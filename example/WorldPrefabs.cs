// The host's prefab templates for the game world: terrain (with walls), coin, fuel can, bridge part.
using UnityEngine;

static partial class Example
{
	/// <summary>
	/// The terrain root carries the mesh, its collider and TerrainScript. A "Walls" child carries a
	/// second mesh with TerrainBaseScript.
	/// </summary>
	public static GameObject BuildTerrainPrefab()
	{
		GameObject root = new GameObject("Terrain", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider), typeof(TerrainScript));
		GameObject walls = new GameObject("Walls", typeof(MeshFilter), typeof(MeshRenderer), typeof(TerrainBaseScript));
		// Parenting keeps the walls in each terrain instance and moves them with it.
		walls.transform.parent = root.transform;
		Host.MakePrefab(root);
		return root;
	}

	public static GameObject BuildCoinPrefab()
	{
		GameObject root = new GameObject("Coin", typeof(AudioSource), typeof(MeshRenderer), typeof(SphereCollider));
		// The "coin" tag and the trigger collider below let the car pass through coins. Vehicle2D
		// forwards trigger entries to its listener.
		root.tag = "coin";
		root.GetComponent<AudioSource>().clip = Clip("coin");
		SphereCollider sphere = root.GetComponent<SphereCollider>();
		sphere.isTrigger = true;
		sphere.radius = 0.4f;
		root.AddComponent<CoinScript>();
		Host.MakePrefab(root);
		return root;
	}

	public static GameObject BuildOilPrefab()
	{
		GameObject root = new GameObject("Oil", typeof(AudioSource), typeof(MeshRenderer), typeof(BoxCollider));
		root.tag = "oil";
		root.GetComponent<AudioSource>().clip = Clip("oil");
		// A trigger too, so the fuel can is picked up by contact rather than blocking the car.
		root.GetComponent<BoxCollider>().isTrigger = true;
		OilScript oil = root.AddComponent<OilScript>();
		oil.rotationSpeedY = 90;
		oil.collectLiveTime = 0.5f;
		Host.MakePrefab(root);
		return root;
	}

	public static GameObject BuildBridgePartPrefab()
	{
		GameObject root = new GameObject("BridgePart", typeof(MeshRenderer), typeof(BoxCollider), typeof(Rigidbody), typeof(BridgePartScript));
		// A flat plank of 1 by 0.2 by 2 units.
		root.GetComponent<BoxCollider>().size = new Vector3(1, 0.2f, 2);
		Host.MakePrefab(root);
		return root;
	}
}
