/*
 * Plays runs of the game scene through Play commands: each test boots, enters a map through the
 * menus, then advances game time in small waits while steering with throttle and touch input,
 * moving the car body directly where a case needs a set position. Checks read the HUD from
 * Play.Show, numbers parsed with Number, and the stored coins and bests in DBHandler. The HUD
 * distance is twice the car's x in world units, as the first test shows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RunTests
{
	static DBHandler db = DBHandler.instance;

	/// <summary>
	/// Single throws unless exactly one car is in the scene.
	/// </summary>
	static CarAndDriverScript Car() { return Object.FindObjectsOfType<CarAndDriverScript>().Single(); }

	static Rigidbody Body() { return Car().vehicleGameObject.rigidbody; }

	/// <summary>
	/// Map button, Next from the car screen to upgrades, Play, then half a second for the run to
	/// start.
	/// </summary>
	static void Enter(int map = 0) { Play.Do("click button " + map, "click Next", "click Play", "wait 0.5"); }

	/// <summary>
	/// Parses the first capture group of the first match in the current dump; with no match the
	/// group is empty and int.Parse throws.
	/// </summary>
	static int Number(string pattern) { return int.Parse(Regex.Match(Play.Show(), pattern).Groups[1].Value); }

	/// <summary>
	/// Waits in 0.02 s steps up to 2000 times, 40 s of game time, and returns the dump whether or
	/// not the text turned up, so callers check it themselves.
	/// </summary>
	static string Until(string text)
	{
		for (int i = 0; i < 2000 && !Play.Show().Contains(text); i++) Play.Do("wait 0.02");
		return Play.Show();
	}

	/// <summary>
	/// Half throttle, then 0.1 s waits until the body passes x or 50 s run out; the throttle stays
	/// on afterwards, so callers set it back to 0.
	/// </summary>
	static void DriveTo(float x)
	{
		Play.Do("throttle 0.5");
		for (int i = 0; i < 500 && Body().position.x < x; i++) Play.Do("wait 0.1");
	}

	/// <summary>
	/// Puts the body up units above the track at x, interpolating between the path vertices on
	/// either side: for (10, 2) and (20, 6), x = 15 gives 4 + up. x must lie after the first vertex
	/// and before the last, or an index falls out of range. Velocity is cleared so the drop starts
	/// from rest.
	/// </summary>
	static void Place(float x, float up)
	{
		List<Vector2> p = SvgParser.instance.pathVertices;
		int i = p.FindIndex(v => v.x > x);
		Body().position = new Vector3(x, Mathf.Lerp(p[i - 1].y, p[i].y, (x - p[i - 1].x) / (p[i].x - p[i - 1].x)) + up, 0);
		Body().velocity = Vector3.zero;
	}

	[Fact]
	public void TouchAndThrottleDriveBrakeAndBackUpWithTheHudAndSounds()
	{
		Play.Boot();
		Enter();
		// Touching the right side drives forward; after 1.5 s the engine sound is full, pitch 1.5
		// and volume 1.
		Play.Do("touch right", "wait 1.5");
		Rigidbody b = Body();
		float x = b.position.x;
		Assert.True(x > 2 && b.velocity.x > 4);
		// On a fresh store the best follows the run live, at 2 m per unit of x: x = 3.4 shows 6m.
		Assert.Contains("Distance: " + (int)(x * 2) + "m/100m(best:" + (int)(x * 2) + "m)\n", Play.Show());
		Assert.Equal(1.5f, Car().engineSoundSource.pitch);
		Assert.Equal(1f, Car().engineSoundSource.volume);
		// Full reverse while still rolling forward brakes and starts the skid sound; after 3 more
		// seconds the car is backing up.
		Play.Do("touch none", "throttle -1", "wait 0.1");
		Assert.True(Car().skidSoundSource.isPlaying);
		Play.Do("wait 3");
		Assert.True(b.position.x < x && b.velocity.x < -1);
		// Touching the left side reverses past 5 units/s; with no input the engine falls back to
		// idle, pitch and volume 0.5.
		Play.Do("touch left", "throttle 0", "wait 1");
		Assert.True(b.velocity.x < -5);
		Play.Do("touch none", "wait 1");
		Assert.Equal(0.5f, Car().engineSoundSource.pitch);
		Assert.Equal(0.5f, Car().engineSoundSource.volume);
	}

	[Fact]
	public void PassingTheTargetCountsUpItsBonusAndShowsTheNextTarget()
	{
		Play.Boot();
		Enter();
		// A fresh store starts with the 100m target; its bonus counts up on the HUD, first showing
		// +16.
		Assert.Contains("TargetTip: Target: Reach 100m\n", Play.Show());
		Play.Do("throttle 0.5");
		Assert.Contains("Target Bonus: +16 Coin\n", Until("Target Bonus"));
		int coins = Number("Coins: (\\d+)");
		// Braking while the bonus counts leaves Coins as they are; the full 500 is added once the
		// count ends and the 200m target shows.
		Play.Do("throttle -1");
		Assert.Equal(coins, Number("Coins: (\\d+)"));
		Until("Target Bonus: +500 Coin\n");
		Assert.Contains("Distance: 10", Until("Target: Reach 200m"));
		Assert.Equal(coins + 500, Number("Coins: (\\d+)"));
	}

	[Fact]
	public void CoinsAddTheirValuesAndAFuelCanRefillsToMaxAndSpinsAway()
	{
		Play.Boot();
		Enter();
		SvgParser map = SvgParser.instance;
		DriveTo(20);
		// The coins already passed are those whose x is under 20; their values summed must match
		// the HUD.
		int passed = map.coinValueList.Where((v, i) => map.coinList[i].x < 20).Sum();
		Assert.True(passed > 0);
		Assert.Contains("Coins: " + passed + "\n", Play.Show());
		Vector2 can = map.oilList[0];
		Image bar = GameObject.Find("FuelBar").GetComponent<Image>();
		// Stops 4 units short of the first fuel can with the bar below 90%, then waits up to 2 s
		// for the pickup to fill it; a full bar is pure green.
		DriveTo(can.x - 4);
		Assert.True(bar.fillAmount < 0.9f);
		OilScript oil = Object.FindObjectsOfType<OilScript>().Single(o => Mathf.Abs(o.transform.position.x - can.x) < 0.1f);
		for (int i = 0; i < 100 && bar.fillAmount < 0.99f; i++) Play.Do("wait 0.02");
		Assert.Equal(1f, bar.color.g);
		Assert.True(bar.color.r < 0.05f);
		float y = oil.transform.position.y, turn = oil.transform.eulerAngles.y;
		Play.Do("wait 0.1");
		// After pickup the can rises and spins, and within 0.6 s it is switched off, by which time
		// a little fuel has drained again.
		Assert.True(oil.transform.position.y > y && oil.transform.eulerAngles.y != turn);
		Play.Do("wait 0.5");
		Assert.False(oil.gameObject.activeSelf);
		Assert.InRange(bar.fillAmount, 0.9f, 0.995f);
	}

	[Fact]
	public void AJumpShowsAirTimeAndAFullTurnGivesTheFlipBonus()
	{
		Play.Boot();
		Enter();
		// 25 units above the track at x = 30 gives air time within a second; the flip test below
		// shows a flip alone pays the 1000 coins.
		Place(30, 25);
		Play.Do("throttle 1", "wait 1");
		Assert.Contains("AirBonus: AIR TIME  +", Play.Show());
		Assert.Contains("Coins: 1000\n", Until("FlipBonus: FLIP!"));
	}

	[Fact]
	public void RunningOutOfFuelBlinksLowThenEndsTheRunThreeSecondsLater()
	{
		Play.Boot();
		Enter();
		// About 41 s of idling brings fuel under 20%: the bar turns red and LowFuel's alpha
		// changes between frames.
		Play.Do("wait 41");
		Image low = GameObject.Find("LowFuel").GetComponent<Image>(), bar = GameObject.Find("FuelBar").GetComponent<Image>();
		float alpha = low.color.a;
		Play.Do("wait 0.1");
		Assert.NotEqual(alpha, low.color.a);
		Assert.True(bar.fillAmount < 0.2f && bar.color.r == 1 && bar.color.g < 0.4f);
		for (int i = 0; i < 1000 && bar.fillAmount > 0; i++) Play.Do("wait 0.02");
		// The run ends 3 s after the bar empties: no summary at 2.9 s, one by 3.1 s, with nothing
		// earned since the car never drove.
		Play.Do("wait 2.9");
		Assert.DoesNotContain("Summary", Play.Show());
		Play.Do("wait 0.2");
		Assert.Contains("Summary: Distance: 0m   +0 COINS   0 x AIR TIME   0 x FLIP\n", Play.Show());
	}

	[Fact]
	public void TheHeadOnTheGroundEndsTheRunAfterThreeSecondsWithItsSummaryAndSnapshot()
	{
		Play.Boot();
		Enter();
		DriveTo(16);
		Play.Do("throttle 0");
		int meters = Number("Distance: (\\d+)m"), coins = Number("Coins: (\\d+)");
		// Upside down and 2 units above the track, the car lands on its roof; the summary comes
		// between 2.5 and 3.5 s later.
		Body().rotation = Quaternion.Euler(0, 0, 180);
		Place(Body().position.x, 2);
		Play.Do("wait 2.5");
		Assert.DoesNotContain("Summary", Play.Show());
		Play.Do("wait 1");
		Assert.Contains("Summary: Distance: " + meters + "m   +" + coins + " COINS   0 x AIR TIME   0 x FLIP\n", Play.Show());
		// Game over stops time and saves the coins and the best; Continue to upgrades leaves the
		// coin count unchanged.
		Assert.Equal(0, Time.timeScale);
		Assert.NotNull(GameObject.Find("Snapshot").GetComponent<RawImage>().texture);
		Assert.Equal(coins, db.GetCoinCount());
		Assert.Equal(meters, db.GetBestForMap("countryside"));
		Play.Do("click Continue");
		Assert.StartsWith("scene UpgradeScene", Play.Show());
		Assert.Equal(coins, db.GetCoinCount());
	}

	[Fact]
	public void TheMenuPausesResumesExitsAndRestarts()
	{
		Play.Boot();
		Enter();
		DriveTo(16);
		// Pause stops time, so the body holds still through a whole second.
		Play.Do("throttle 0", "click Pause");
		Vector3 at = Body().position;
		Play.Do("wait 1");
		Assert.Equal(0, Time.timeScale);
		Assert.Equal(at, Body().position);
		Play.Do("click Resume", "wait 0.1");
		Assert.NotEqual(at, Body().position);
		// Exit asks for confirmation; ExitConfirm saves the run's coins and distance, sets time
		// scale back to 1 and goes to upgrades.
		Play.Do("click Pause", "click Exit");
		Assert.Contains("button ExitConfirm\nbutton ExitCancel\n", Play.Show());
		Play.Do("click ExitCancel");
		Assert.DoesNotContain("ExitConfirm", Play.Show());
		int meters = Number("Distance: (\\d+)m"), coins = Number("Coins: (\\d+)");
		Play.Do("click Exit", "click ExitConfirm");
		Assert.StartsWith("scene UpgradeScene", Play.Show());
		Assert.Equal(1, Time.timeScale);
		Assert.Equal(coins, db.GetCoinCount());
		Assert.Equal(meters, db.GetBestForMap("countryside"));
		Play.Do("click Play", "wait 0.5");
		DriveTo(20);
		// Restart from the pause menu also saves, so best and coins rise past the exited run's;
		// the new run starts at 0m showing that best.
		Play.Do("throttle 0", "click Pause", "click Restart", "wait 0.5");
		Assert.Contains("Distance: 0m/100m(best:" + db.GetBestForMap("countryside") + "m)", Play.Show());
		Assert.True(db.GetBestForMap("countryside") > meters && db.GetCoinCount() > coins);
	}

	[Fact]
	public void TheDarkNightMapDimsTheLightAndTurnsOnTheCarLight()
	{
		Play.Boot();
		db.UnlockMap("darknight");
		Enter(2);
		Assert.Equal(new Color(0.15f, 0.15f, 0.15f, 1), RenderSettings.ambientLight);
		Assert.Null(GameObject.Find("Light"));
		Assert.True(Car().headLight.activeSelf);
	}

	[Fact]
	public void TheCameraFollowsTheCarPullsBackWithSpeedAndDrivesTheWorld()
	{
		Play.Boot();
		Enter();
		Camera camera = Camera.main;
		float z = camera.transform.position.z;
		Play.Do("throttle 1", "wait 1.5");
		// At speed the car sits left of centre, viewport x 0.15 to 0.29 and y 0.42, and the camera
		// has moved more than 0.5 back in z.
		Vector3 view = camera.WorldToViewportPoint(Body().position);
		Assert.InRange(view.x, 0.15f, 0.29f);
		Assert.Equal(0.42f, view.y, 3);
		Assert.True(camera.transform.position.z < z - 0.5f);
		Play.Do("throttle 0");
		Place(200, 3);
		Play.Do("wait 1.5");
		// After the car is placed at x = 200, the world generator's edge is 5 units past the
		// camera's viewMaxX and the car lands on generated ground.
		Assert.Equal(camera.GetComponent<SmoothCamera>().viewMaxX + 5, Object.FindObjectsOfType<GameWorldGenerator>().Single().viewMaxX);
		Assert.True(Car().vehicleGameObject.GetComponent<Vehicle2D>().HasCollisionOnGround());
	}

	/// <summary>
	/// Raises engine and fuel level minus 1 times, so level 2 means one upgrade of each; idles 45
	/// s, reads the fuel left, then reverses at full throttle and returns the reverse speed after 1
	/// s and after 3 s.
	/// </summary>
	static (float fuel, float early, float top) Trial(int level)
	{
		Play.Boot();
		for (int i = 1; i < level; i++) { db.UpgradeCar("jeep", "engine"); db.UpgradeCar("jeep", "fuel"); }
		Enter();
		Play.Do("wait 45");
		float fuel = GameObject.Find("FuelBar").GetComponent<Image>().fillAmount;
		Play.Do("throttle -1", "wait 1");
		float early = -Body().velocity.x;
		Play.Do("wait 2");
		return (fuel, early, -Body().velocity.x);
	}

	[Fact]
	public void HigherEngineAndFuelLevelsGoFasterAndLastLonger()
	{
		var basic = Trial(1);
		var upgraded = Trial(2);
		Assert.True(upgraded.fuel > basic.fuel + 0.1f);
		Assert.True(upgraded.early > basic.early + 0.3f);
		Assert.True(upgraded.top > basic.top + 1);
	}

	[Fact]
	public void AirTimePaysInStepsAndCountsOncePerJump()
	{
		Play.Boot();
		Enter();
		// Dropped 40 units above a point 2 units past the first pit, the car stays airborne long
		// enough for the bonus to climb through its steps; shown keeps each distinct value in the
		// order seen until the summary.
		Vector2 pit = SvgParser.instance.deathList[0];
		Body().position = new Vector3(pit.x + 2, pit.y + 40, 0);
		List<string> shown = new List<string>();
		for (int i = 0; i < 500 && !Play.Show().Contains("Summary"); i++)
		{
			Play.Do("wait 0.02");
			string air = Regex.Match(Play.Show(), "AIR TIME  \\+(\\d+)").Groups[1].Value;
			if (air != "" && !shown.Contains(air)) shown.Add(air);
		}
		Assert.Equal(new[] { "25", "50", "75", "100", "200", "300", "400", "500", "1000", "1500" }, shown.Take(10));
		// However many steps appeared, the summary counts one air time.
		Assert.Contains("1 x AIR TIME", Play.Show());
	}

	[Fact]
	public void AFlipCountsAtThreeHundredDegreesOfTurn()
	{
		Play.Boot();
		Enter();
		Place(30, 40);
		// Rotation set frame by frame up to 299 degrees pays nothing; one more frame at 301 pays
		// the 1000-coin flip, so the threshold lies between.
		foreach (float z in new[] { 60, 120, 180, 240, 299 })
		{
			Body().rotation = Quaternion.Euler(0, 0, z);
			Play.Do("wait 0.02");
		}
		Assert.Contains("Coins: 0\n", Play.Show());
		Body().rotation = Quaternion.Euler(0, 0, 301);
		Play.Do("wait 0.02");
		Assert.Contains("Coins: 1000\n", Play.Show());
	}

	[Fact]
	public void TheStoredBestSetsTheTargetLevelAndItsRewardIsStartPlusDeltaPerLevel()
	{
		Play.Boot();
		// A stored best of 250 sets the target to the next hundred above, 300m; Place(151) is
		// 302m, just past it, which pays +1000 and moves the target to 400m.
		db.SaveRecordForMap("countryside", "jeep", 250);
		Enter();
		string s = Play.Show();
		Assert.Contains("Distance: 0m/300m(best:250m)\n", s);
		Assert.Contains("Target: Reach 300m\n", s);
		Place(151, 1);
		Until("Target Bonus: +1000 Coin\n");
		Assert.Contains("Coins: 1000\n", Until("Target: Reach 400m\n"));
	}

	[Fact]
	public void OnlyInputAgainstMotionFasterThanOneBrakes()
	{
		Play.Boot();
		Enter();
		Play.Do("wait 0.6");
		Rigidbody b = Body();
		// 0.9 is under the threshold of 1, so full reverse against it is plain driving: the engine
		// pitch rises and no skid plays.
		b.velocity = new Vector3(0.9f, 0, 0);
		Play.Do("throttle -1");
		Assert.True(Car().engineSoundSource.pitch > 0.5f && !Car().skidSoundSource.isPlaying);
		Play.Do("throttle 0", "wait 0.5");
		// At -5 a forward input brakes: idle engine, skid sound, and speed cut to between -4.9 and
		// 0.
		b.velocity = new Vector3(-5, 0, 0);
		Play.Do("throttle 1");
		Assert.Equal(0.5f, Car().engineSoundSource.pitch);
		Assert.True(Car().skidSoundSource.isPlaying);
		Assert.InRange(b.velocity.x, -4.9f, 0);
	}

	[Fact]
	public void AGameOverInAPitAfterOneSecondIsSavedOnce()
	{
		Play.Boot();
		Enter();
		Vector2 pit = SvgParser.instance.deathList[0];
		Rigidbody b = Body();
		// Half a unit above the track just past the first pit, the car drops in; the run ends
		// between 0.9 and 1.1 s after it falls below the pit's y.
		b.position = new Vector3(pit.x + 2, pit.y + 0.5f, 0);
		for (int i = 0; i < 100 && b.position.y > pit.y; i++) Play.Do("wait 0.02");
		Play.Do("wait 0.9");
		Assert.DoesNotContain("Summary", Play.Show());
		Play.Do("wait 0.2");
		Assert.Contains("Summary", Play.Show());
		int coins = db.GetCoinCount(), best = db.GetBestForMap("countryside");
		// The best saved is the distance at placement: x = pit.x + 2 at 2 m per unit gives 2 *
		// pit.x + 4.
		Assert.True(coins > 0 && best == (int)(2 * pit.x + 4));
		// Restart after game over does not save the same run a second time.
		Play.Do("click Restart", "wait 0.5");
		Assert.Equal(coins, db.GetCoinCount());
		Assert.Equal(best, db.GetBestForMap("countryside"));
	}
}
