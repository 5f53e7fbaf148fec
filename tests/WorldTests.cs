/*
 * Checks how the SVG map parser and the world generator build the driving world.
 * SvgParser.instance holds the parsed lists: path and cave-top vertices as segment pairs with
 * distances and angles, plus sorted bridge, death, coin and oil points. Tests boot the game, start
 * a map or parse an SVG of their own, then move the car by hand with MoveTo so the generator
 * builds and frees terrain pieces, coins and oil around the view. Sweep records everything built
 * along the way. The checks compare it with the parsed lists, with mesh vertex layouts and with
 * pooling.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class WorldTests
{
	static SvgParser parser = SvgParser.instance;

	static GameWorldGenerator World { get { return Object.FindObjectsOfType<GameWorldGenerator>()[0]; } }

	/// <summary>
	/// The same index picks both the map button and the RamData.MAPS entry, and unlocking first
	/// lets the map be played.
	/// </summary>
	static Vehicle2D Start(int map)
	{
		Play.Boot();
		DBHandler.instance.UnlockMap(RamData.MAPS[map]);
		Play.Do("click button " + map, "click Next", "click Play", "wait 0.04");
		return Object.FindObjectsOfType<Vehicle2D>()[0];
	}

	/// <summary>
	/// The body is made kinematic so physics no longer moves it, placed at x at height 50, and one
	/// short wait lets the generator react.
	/// </summary>
	static void MoveTo(float x)
	{
		Rigidbody car = Object.FindObjectsOfType<Vehicle2D>()[0].rigidbody;
		car.isKinematic = true;
		car.position = new Vector3(x, 50, 0);
		Play.Do("wait 0.04");
	}

	static Vector2 V(float x, float y) { return new Vector2(x, y); }

	/// <summary>
	/// Paths are stored as segment pairs: each pair starts where the previous one ended. d grows by
	/// each segment's length, and a holds the segment angle in degrees on both ends. Example:
	/// (0,0)-(3,4) starting at distance 0 gives end distance 5 and angle about 53.13.
	/// </summary>
	static void Segments(List<Vector2> v, List<float> d, List<float> a)
	{
		Assert.True(v.Count > 0 && v.Count % 2 == 0 && d.Count == v.Count && a.Count == v.Count);
		for (int i = 0; i < v.Count; i += 2)
		{
			if (i > 0) Assert.Equal(v[i - 1], v[i]);
			Assert.Equal(d[i] + Vector2.Distance(v[i], v[i + 1]), d[i + 1], 3);
			Assert.Equal(Mathf.Atan2(v[i + 1].y - v[i].y, v[i + 1].x - v[i].x) * Mathf.Rad2Deg, a[i], 3);
			Assert.Equal(a[i], a[i + 1]);
		}
	}

	[Fact]
	public void ChoosingAMapParsesItsSvgIntoTheLists()
	{
		Play.Boot();
		DBHandler.instance.UnlockMap("darknight");
		parser.deathList.Clear();
		Play.Do("click button 2");
		Segments(parser.pathVertices, parser.pathVerticesDistances, parser.pathAngles);
		Segments(parser.caveTopVertices, parser.caveTopVerticesDistances, parser.caveTopAngles);
		// Each point list must already be sorted by x.
		foreach (List<Vector2> l in new[] { parser.bridgeList, parser.deathList, parser.coinList, parser.oilList })
			Assert.Equal(l.OrderBy(v => v.x), l);
		Assert.Equal(parser.coinList.Count, parser.coinValueList.Count);
		// This map must have two bridge points, four death points, some oil, and coin values that
		// are all positive.
		Assert.True(parser.bridgeList.Count == 2 && parser.deathList.Count == 4 && parser.oilList.Count > 0 && parser.coinValueList.Min() > 0);
	}

	// Moves the view over the world in steps of 5, checking that what it leaves is freed and that
	// nothing stands twice; returns all that was built.
	static HashSet<object> Sweep(float to)
	{
		HashSet<object> built = new HashSet<object>();
		for (float x = 0; x < to; x += 5)
		{
			MoveTo(x);
			GameWorldGenerator w = World;
			List<object> now = new List<object>();
			// Terrain pieces are identified by their start vertex.
			foreach (TerrainScript t in w.GetComponentsInChildren<TerrainScript>())
			{
				now.Add(t.start);
				// Nothing may remain whose end lies 35 or more units left of the view.
				Assert.True(w.viewMinX - t.end.x < 35);
			}
			foreach (Transform t in w.GetComponentsInChildren<Transform>().Where(t => t.parent == w.transform && !t.GetComponent<TerrainScript>()))
			{
				CoinScript coin = t.GetComponent<CoinScript>();
				// Other children are keyed by position and a kind code: the coin value for coins,
				// -1 for oil, 0 for anything else, such as bridge pieces.
				now.Add(((Vector2)t.position, coin ? coin.value : t.GetComponent<OilScript>() ? -1 : 0));
				Assert.True(w.viewMinX - t.position.x < 35);
			}
			// The same piece or item standing twice in one frame fails here.
			Assert.Equal(now.Distinct(), now);
			built.UnionWith(now);
		}
		return built;
	}

	[Fact]
	public void TheMovingViewBuildsTheMapsWorldAndFreesWhatItLeaves()
	{
		Start(2);
		HashSet<object> built = Sweep(parser.pathVertices.Last().x);
		// Expected: the first cave-top piece, a piece starting at every 80th path vertex, every
		// coin with its value, every oil point, and both bridge ends moved half a unit inward.
		List<object> wanted = new List<object> { parser.caveTopVertices[0] };
		for (int i = 0; i < parser.pathVertices.Count; i += 80) wanted.Add(parser.pathVertices[i]);
		for (int i = 0; i < parser.coinList.Count; i++) wanted.Add((parser.coinList[i], parser.coinValueList[i]));
		foreach (Vector2 v in parser.oilList) wanted.Add((v, -1));
		wanted.Add((parser.bridgeList[0] + V(0.5f, 0), 0));
		wanted.Add((parser.bridgeList[1] - V(0.5f, 0), 0));
		// Everything wanted must be among what was built; extra items are allowed.
		Assert.Superset(new HashSet<object>(wanted), built);
	}

	[Fact]
	public void TerrainPiecesAndTheirWallsFollowThePath()
	{
		Start(2);
		// Moving to the cave start puts at least one cave-top piece in view.
		MoveTo(parser.caveTopVertices[0].x);
		TerrainScript[] pieces = World.GetComponentsInChildren<TerrainScript>();
		Assert.Contains(pieces, t => parser.caveTopVertices.Contains(t.start));
		foreach (TerrainScript t in pieces)
		{
			bool cave = parser.caveTopVertices.Contains(t.start);
			List<Vector2> path = cave ? parser.caveTopVertices : parser.pathVertices;
			// Joints appear twice in the path, so LastIndexOf finds the pair that starts the
			// piece: in [A,B,B,C] a piece starting at B gives index 2.
			int first = path.LastIndexOf(t.start);
			Vector3[] c = t.GetComponent<MeshCollider>().sharedMesh.vertices, m = t.GetComponent<MeshFilter>().sharedMesh.vertices;
			Mesh walls = t.GetComponentInChildren<TerrainBaseScript>().GetComponent<MeshFilter>().sharedMesh;
			// Cave-top pieces have no wall mesh; all other pieces must have one.
			Assert.Equal(cave, walls == null);
			for (int i = 0; i < t.pathVertices.Length; i++)
			{
				Vector2 v = path[first + i];
				// The collider uses 4 vertices per segment, with the path ends at offsets 0 and 2:
				// pair 0 gives 0 and 2, pair 1 gives 4 and 6.
				Assert.Equal(v, (Vector2)c[i / 2 * 4 + i % 2 * 2]);
				// The render mesh uses 40 vertices per segment, with the path ends at offsets 20
				// and 22.
				Assert.True(v == (Vector2)m[i / 2 * 40 + 20 + i % 2 * 2]);
				// Walls use 8 vertices per segment: the top edge at offsets 1 and 2 on the path,
				// and the bottom at 0 and 3, 20 units lower.
				if (!cave) Assert.Equal(v, (Vector2)walls.vertices[i / 2 * 8 + 1 + i % 2]);
				if (!cave) Assert.Equal(v - V(0, 20), (Vector2)walls.vertices[i / 2 * 8 + i % 2 * 3]);
			}
		}
	}

	[Fact]
	public void EachMapPlaysFromStartToEnd()
	{
		float air = 0, mostAir = 0;
		int caves = 0, bridges = 0, pits = 0;
		for (int map = 0; map < 4; map++)
		{
			Vehicle2D car = Start(map);
			caves += parser.caveTopVertices.Count;
			bridges += parser.bridgeList.Count;
			// Two death entries per map are left out of the pit count.
			pits += parser.deathList.Count - 2;
			// Drives until time stops or 200 s of level time pass, tracking the longest time spent
			// off the ground.
			while (Time.timeScale > 0 && Time.timeSinceLevelLoad < 200)
			{
				bool ground = car.HasCollisionOnGround();
				// The tilt is folded into [-180, 180), so 350 becomes -10.
				float z = Mathf.Repeat(car.transform.eulerAngles.z + 180, 360) - 180;
				air = ground ? 0 : air + Time.deltaTime;
				mostAir = Mathf.Max(air, mostAir);
				// Full throttle on the ground; in the air, throttle against a tilt beyond 8
				// degrees either way, otherwise none.
				Play.Do("throttle " + (ground ? 1 : z > 8 ? -1 : z < -8 ? 1 : 0));
			}
			Assert.True(car.transform.position.x > parser.pathVertices.Last().x, RamData.MAPS[map] + " ends at " + car.transform.position);
		}
		JSONNode cars = JSON.Parse(((TextAsset)Resources.Load("cars")).text);
		// The fastest spin is the largest final rotation "value" among the cars listed in the cars
		// resource.
		float spin = RamData.CARS.Max(c => cars[c]["rotation"][cars[c]["rotation"].Count - 1]["value"].AsFloat);
		Assert.True(caves > 0 && bridges > 0 && pits > 0);
		// The longest flight must exceed 1 s, and that time multiplied by the fastest spin,
		// converted from radians to degrees, must exceed a full turn.
		Assert.True(mostAir > 1 && mostAir * spin * Mathf.Rad2Deg > 360);
	}

	// Parses an SVG of the test's own as the countryside map.
	static void ParseMap(string svg)
	{
		// Only the first step of Parse runs. The resources root is restored in finally, even when
		// parsing throws.
		string root = Host.resourcesRoot, dir = Path.Combine(Path.GetTempPath(), "game-tests", "res");
		Directory.CreateDirectory(Path.Combine(dir, "maps/countryside"));
		File.WriteAllText(Path.Combine(dir, "maps/countryside/map.svg"), svg);
		Host.resourcesRoot = dir;
		try { parser.Parse("countryside").MoveNext(); }
		finally { Host.resourcesRoot = root; }
	}

	// 40 segments of the given length, starting after (x, y).
	static string FortySegments(float x, float y, float length)
	{
		// With invariant culture the decimals use a point: FortySegments(0, 0, 1) gives "1,0 2,0 …
		// 40,0".
		return string.Join(" ", Enumerable.Range(1, 40).Select(i => (x + i * length).ToString(CultureInfo.InvariantCulture) + "," + y));
	}

	[Fact]
	public void PiecesAndBridgesThatEndInsideTheViewAreBuiltOnce()
	{
		Play.Boot();
		Play.Do("click button 0");
		// The path is 40 unit segments, then 40 segments of 0.02 from x 40 to 40.8; cave tops
		// start at 2 and 50, and the bridge runs from 45 to 46.
		ParseMap("<svg><path d='M0,0 L" + FortySegments(0, 0, 1) + " " + FortySegments(40, 0, 0.02f) + "'/><path id='cavetop' d='M2,-9 L" + FortySegments(2, -9, 0.02f) +
			"'/><path id='cavetop' d='M50,-9 L" + FortySegments(50, -9, 0.02f) + "'/><line class='bridge' x1='45' y1='0' x2='46' y2='0'/></svg>");
		Play.Do("click Next", "click Play", "wait 0.04");
		// The short pieces, both cave tops with y flipped to 9, and the bridge point must each be
		// built.
		Assert.Superset(new HashSet<object> { V(0, 0), V(40, 0), V(2, 9), V(50, 9), (V(46.5f, 0), 0) }, Sweep(60));
	}

	[Fact]
	public void ParserFlipsYAndKeepsPairsDistancesDegreesAndSortedCoins()
	{
		Play.Boot();
		ParseMap("<svg><path d='M0,-1 L3,-5 6,-5'/><path id='cavetop' d='M0,-9 L6,-9'/>" +
			"<line class='death' x1='9' y1='5' x2='12' y2='5'/><line class='bridge' x1='3' y1='-5' x2='6' y2='-5'/><line class='death' x1='1' y1='8' x2='2' y2='8'/>" +
			"<circle cx='5' cy='-2' data-value='25'/><circle class='oil' cx='4' cy='-2'/><circle cx='1' cy='-2' data-value='5'/><circle class='oil' cx='2' cy='-2'/></svg>");
		// y is negated, and the shared joint (3,5) is stored twice.
		Assert.Equal(new[] { V(0, 1), V(3, 5), V(3, 5), V(6, 5) }, parser.pathVertices);
		// The first segment has length 5 (3 across, 4 up) and the second has length 3, giving 0,
		// 5, 5, 8.
		Assert.Equal(new float[] { 0, 5, 5, 8 }, parser.pathVerticesDistances);
		// atan2(4, 3) is about 53.13 degrees; the flat segment is 0.
		Assert.Equal(new[] { 53, 53, 0, 0 }, parser.pathAngles.Select(Mathf.RoundToInt));
		Assert.Equal(new[] { V(0, 9), V(6, 9) }, parser.caveTopVertices);
		Assert.Equal(new[] { V(3, 5), V(6, 5) }, parser.bridgeList);
		// Death lines are flipped and sorted by x, whatever order the SVG gives them in.
		Assert.Equal(new[] { V(1, -8), V(2, -8), V(9, -5), V(12, -5) }, parser.deathList);
		Assert.Equal(new[] { V(1, 2), V(5, 2) }, parser.coinList);
		// Coin values follow their coins through the sort.
		Assert.Equal(new[] { 5, 25 }, parser.coinValueList);
		Assert.Equal(new[] { V(2, 2), V(4, 2) }, parser.oilList);
	}

	[Fact]
	public void APiecesVerticesLieOnItsPathOnTheRightSide()
	{
		Play.Boot();
		// sign -1 builds a cave-top piece, whose mesh must lie above the path instead of below it.
		foreach (int sign in new[] { 1, -1 })
		{
			TerrainScript t = ((GameObject)Object.Instantiate(Example.BuildTerrainPrefab())).GetComponent<TerrainScript>();
			t.isCaveTop = sign < 0;
			t.Init();
			// (i + 1) / 2 repeats each joint: i = 0..5 gives (0,0), (1,1), (1,1), (2,2), (2,2),
			// (3,0).
			for (int i = 0; i < t.pathVertices.Length; i++) t.pathVertices[i] = V((i + 1) / 2, (i + 1) / 2 % 3);
			t.ResetByPathVertices();
			Vector3[] m = t.GetComponent<MeshFilter>().sharedMesh.vertices, c = t.GetComponent<MeshCollider>().sharedMesh.vertices;
			for (int i = 0; i < m.Length; i++)
			{
				// Every mesh vertex shares x with one end of its segment and lies within HEIGHT of
				// the path on the piece's side, within 0.001.
				Vector2 on = t.pathVertices[i / 40 * 2 + i % 4 / 2];
				Assert.Equal(on.x, m[i].x);
				Assert.InRange((m[i].y - on.y) * sign, -TerrainScript.HEIGHT - 0.001f, 0.001f);
			}
			for (int i = 0; i < c.Length; i++) Assert.Equal(t.pathVertices[i / 4 * 2 + i % 4 / 2], (Vector2)c[i]);
			// The rebuilt collider must be found by a physics query near path vertex 43.
			Assert.Contains(t.GetComponent<MeshCollider>(), Physics.OverlapSphere(t.pathVertices[43], 0.1f));
		}
	}

	[Fact]
	public void AFreedPieceIsReusedFromThePool()
	{
		Start(0);
		// At the start exactly one piece is active; the count including inactive ones gives the
		// pool size.
		TerrainScript first = World.GetComponentsInChildren<TerrainScript>().Single();
		int pool = World.GetComponentsInChildren<TerrainScript>(true).Length;
		// Moving 50 units past vertex 79 leaves the first piece behind, so it is deactivated.
		MoveTo(parser.pathVertices[79].x + 50);
		Assert.False(first.gameObject.activeSelf);
		// The same object comes back as the piece starting at vertex 160, and the pool does not
		// grow.
		MoveTo(parser.pathVertices[160].x);
		Assert.True(first.gameObject.activeSelf);
		Assert.Equal(parser.pathVertices[160], first.start);
		Assert.Equal(pool, World.GetComponentsInChildren<TerrainScript>(true).Length);
	}
}
