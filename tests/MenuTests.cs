/*
 * Drives the menu screens through Play: each test boots the game, clicks objects by name, reads
 * the text dump from Play.Show and checks it together with the saved state in DBHandler. Restart
 * stores a balance and a countryside best of 42 m, then boots again on the same prefs file, so the
 * screens load those values as on a return visit. Tests do not run in parallel, which Play.cs
 * sets, and they share the static db, RamData and the prefs file on disk.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
	static DBHandler db = DBHandler.instance;

	/// <summary>
	/// The first Boot deletes the prefs file, so the coins and record land in an empty store; the
	/// second keeps the file, so the menus open on exactly this balance and best.
	/// </summary>
	static void Restart(int coins)
	{
		Play.Boot();
		db.AddCoin(coins);
		db.SaveRecordForMap("countryside", "jeep", 42);
		Play.Boot(fresh: false);
	}

	/// <summary>
	/// Looks only at the first object with the button's name and reports whether its child is
	/// switched on itself, whatever its parents; a missing child makes this throw.
	/// </summary>
	static bool Active(string button, string child) { return Example.Buttons(button)[0].transform.Find(child).gameObject.activeSelf; }

	/// <summary>
	/// Single throws unless exactly one car preview exists, so a screen that leaves an old preview
	/// behind fails here.
	/// </summary>
	static string Preview() { return Object.FindObjectsOfType<CarAndDriverScript>().Single().name; }

	[Fact]
	public void MapScreenListsMapsAndKeepsSettingsUntilCleared()
	{
		Restart(700);
		db.UnlockMap("desert");
		db.UnlockCarIfLocked("tractor");
		// Music and Sound each mute only their own source; the reboot below shows both settings
		// are stored.
		Play.Do("click Music");
		Assert.True(UIAudioManager.instance.musicSource.mute);
		Assert.False(UIAudioManager.instance.soundSource.mute);
		Play.Do("click Sound");
		Play.Boot(fresh: false);
		string s = Play.Show();
		Assert.Contains("Balance: 700\n", s);
		Assert.Contains("MapName: Countryside\ntext Best: Best: 42m\n", s);
		Assert.Contains("MapName: Desert\ntext Best: Best: 0m\n", s);
		// Arctic is still locked, so its price, 15000, shows in place of a best.
		Assert.Contains("MapName: Arctic\ntext Best: Cost: 15000 coins\n", s);
		Assert.Contains("MusicOff: Music: off\nbutton Sound\ntext SoundOff: Sound: off\n", s);
		Assert.True(UIAudioManager.instance.musicSource.mute && UIAudioManager.instance.soundSource.mute);
		// ClearData resets balance, bests, map unlocks and both mute settings; the jeep stays
		// unlocked while the tractor unlocked above is locked again.
		Play.Do("click ClearData");
		Play.Boot(fresh: false);
		s = Play.Show();
		Assert.Contains("Balance: 0\n", s);
		Assert.Contains("MapName: Countryside\ntext Best: Best: 0m\n", s);
		Assert.Contains("MapName: Desert\ntext Best: Cost: 3000 coins\n", s);
		Assert.Contains("MusicOn: Music: on\nbutton Sound\ntext SoundOn: Sound: on\n", s);
		Assert.False(UIAudioManager.instance.musicSource.mute || UIAudioManager.instance.soundSource.mute);
		Assert.True(db.IsCarUnlocked("jeep"));
		Assert.False(db.IsCarUnlocked("tractor"));
	}

	[Fact]
	public void LockedMapIsUnlockedWithCoins()
	{
		Restart(5000);
		// Dark Night, map 2, costs 8000 against 5000 coins, so the dialog shows the 3000 shortfall
		// and turns Confirm into Get Coins, which opens a screen with a Return button.
		Play.Do("click button 2");
		string s = Play.Show();
		Assert.Contains("UnlockTitle: Unlock Dark Night?\ntext UnlockDescription: The same roads after dark", s);
		Assert.Contains("UnlockCost: Unlock cost: 8000 coins\ntext UnlockCostMargin: You need 3000 more coins\nbutton Confirm\ntext ConfirmText: Get Coins\n", s);
		Play.Do("click Confirm");
		Assert.DoesNotContain("UnlockTitle", Play.Show());
		Assert.Contains("button Return", Play.Show());
		// Cancel on the map 3 dialog closes it without buying.
		Play.Do("click Return", "click button 3", "click Cancel");
		Assert.DoesNotContain("Unlock", Play.Show());
		// Desert costs 3000: 5000 minus 3000 leaves the 2000 checked below, and its Gray overlay
		// goes off while Dark Night's stays on.
		Play.Do("click button 1", "click Confirm");
		s = Play.Show();
		Assert.Contains("Balance: 2000\n", s);
		Assert.Contains("MapName: Desert\ntext Best: Best: 0m\n", s);
		Assert.False(Active("button 1", "Gray"));
		Assert.True(Active("button 2", "Gray"));
		Assert.True(db.IsMapUnlocked("desert"));
	}

	[Fact]
	public void CarScreenSelectsUnlocksAndMovesOn()
	{
		Restart(2500);
		// Opens the car screen for map 0; an unlocked car shows an empty price.
		Play.Do("click button 0");
		string s = Play.Show();
		Assert.Contains("MapTitle: Countryside - best:42m\ntext Balance: 2500\n", s);
		Assert.Contains("title: Jeep\ntext price: \n", s);
		Assert.Contains("title: Tractor\ntext price: 2000\n", s);
		Assert.True(Active("car 0", "border"));
		Assert.StartsWith("jeep", Preview());
		// Clicking a locked car only selects it and swaps the preview; Next then asks to unlock
		// it.
		Play.Do("click car 2");
		Assert.False(Active("car 0", "border"));
		Assert.True(Active("car 2", "border"));
		Assert.StartsWith("buggy", Preview());
		Play.Do("click Next");
		Assert.Contains("Unlock Buggy?", Play.Show());
		// A shortfall of 2500 with 2500 in hand means the buggy costs 5000.
		Assert.Contains("You need 2500 more coins", Play.Show());
		Play.Do("click Confirm");
		Assert.Contains("button Return", Play.Show());
		// The tractor at 2000 leaves 2500 minus 2000, the 500 checked below.
		Play.Do("click Return", "click car 1", "click Next", "click Confirm");
		s = Play.Show();
		Assert.Contains("Balance: 500\n", s);
		Assert.Contains("title: Tractor\ntext price: \n", s);
		Assert.True(db.IsCarUnlocked("tractor"));
		// Back goes to the map screen; Next from the car screen now goes to upgrades, since the
		// selected car is unlocked.
		Play.Do("click Back");
		Assert.StartsWith("scene SelectMapScene", Play.Show());
		Play.Do("click button 0", "click Next");
		Assert.StartsWith("scene UpgradeScene", Play.Show());
	}

	[Fact]
	public void UpgradeScreenRaisesAndKeepsLevels()
	{
		Restart(400);
		// Selects the tractor directly in RamData and unlocks it, so Next from the car screen
		// lands on its upgrades.
		RamData.selectedCarIndex = 1;
		RamData.selectedCarKey = "tractor";
		db.UnlockCarIfLocked("tractor");
		Play.Do("click button 0", "click Next");
		string s = Play.Show();
		Assert.Contains("title: engine\ntext level: levels: 1/4\ntext price: 200\n", s);
		// The tractor's rotation item has a single entry and is not listed, as
		// ItemWithOneEntryIsNotOffered checks.
		Assert.DoesNotContain("rotation", s);
		Assert.Equal(10, Object.FindObjectsOfType<Vehicle2D>().Single().torque);
		Play.Do("click UpgradeItem(Clone)");
		s = Play.Show();
		Assert.Contains("UpgradeDescription: More power and a higher top speed.\ntext UpgradePrice: Upgrade cost: 200 coins\ntext UpgradePriceMargin: \nbutton Upgrade", s);
		// 400 minus 200 leaves 200, short of the next price, 300, by 100, so the dialog's button
		// turns into Get Coins.
		Play.Do("click Upgrade", "click UpgradeItem(Clone)");
		s = Play.Show();
		Assert.Contains("Balance: 200\n", s);
		Assert.Contains("title: engine\ntext level: levels: 2/4\ntext price: 300\n", s);
		Assert.Contains("UpgradePriceMargin: You need 100 more coins\nbutton Upgrade\ntext UpgradeText: Get Coins", s);
		Play.Do("click Cancel", "click Back");
		Assert.StartsWith("scene SelectCarScene", Play.Show());
		Play.Do("click Next");
		Assert.Contains("levels: 2/4", Play.Show());
		// Engine level 2 raises the loaded car's torque from 10 to 11.
		Assert.Equal(11, Object.FindObjectsOfType<Vehicle2D>().Single().torque);
		// Two more stored upgrades take the engine from 2 to 4, its maximum, so the dialog shows
		// no Upgrade button.
		db.UpgradeCar("tractor", "engine");
		db.UpgradeCar("tractor", "engine");
		Play.Do("click UpgradeItem(Clone)");
		Assert.Contains("UpgradeDescription: You have already upgraded this to the maximum  level available.\n", Play.Show());
		Assert.DoesNotContain("button Upgrade\n", Play.Show());
		Play.Do("click Cancel", "click Play");
		Assert.StartsWith("scene GameScene", Play.Show());
	}

	[Fact]
	public void PurchaseNotificationUpdatesTheBalanceOfTheOpenScreenOnly()
	{
		Play.Boot();
		Text left = null;
		string before = null;
		// Each pass reads the open screen's Balance, adds 10 coins, posts the purchase
		// notification and checks that this Text follows the new count while the Text of the
		// screen left in the pass before keeps the value it had; on the first pass both left and
		// before are null.
		foreach (string leave in new[] { "click button 0", "click Next", "click Back" })
		{
			Text balance = GameObject.Find("Balance").GetComponent<Text>();
			db.AddCoin(10);
			NotificationCenter.DefaultCenter.PostNotification(null, "OnPurchaseDoneNotifycation");
			Assert.Equal(db.GetCoinCount().ToString(), balance.text);
			Assert.Equal(before, left?.text);
			left = balance;
			before = balance.text;
			Play.Do(leave);
		}
		// Fails if anything was recorded in Host.errors across the three screens.
		Assert.Empty(Host.errors);
	}

	[Fact]
	public void NextPricePastLevelThreeFollowsTheFirstThreePrices()
	{
		Play.Boot();
		Assert.Equal(250, CarsConfigLoader.instance.GetNextPriceForUpgradeItem("jeep", "rotation", 3));
		Assert.Equal(400, CarsConfigLoader.instance.GetNextPriceForUpgradeItem("jeep", "rotation", 4));
		Assert.Equal(600, CarsConfigLoader.instance.GetNextPriceForUpgradeItem("jeep", "rotation", 5));
	}

	[Fact]
	public void ItemWithOneEntryIsNotOffered()
	{
		Play.Boot();
		Assert.Equal(1, CarsConfigLoader.instance.GetMaxForUpgradeItem("tractor", "rotation"));
		Assert.Equal(new[] { "engine", "suspension", "tire", "4wd", "fuel", "downforce" }, CarsConfigLoader.instance.GetUpgradeItems("tractor"));
	}

	[Fact]
	public void LockedCarIsLoadedAtLevelOne()
	{
		Play.Boot();
		// An upgrade stored while the tractor is locked is ignored on load, torque 10, and takes
		// effect once the car is unlocked, torque 11.
		db.UpgradeCar("tractor", "engine");
		Assert.Equal(10, CarsConfigLoader.instance.LoadCar("tractor").GetComponentInChildren<Vehicle2D>().torque);
		db.UnlockCarIfLocked("tractor");
		Assert.Equal(11, CarsConfigLoader.instance.LoadCar("tractor").GetComponentInChildren<Vehicle2D>().torque);
	}

	[Fact]
	public void AddCoinReturnsTheBalanceAndTheBestDistanceIsKept()
	{
		Play.Boot();
		// AddCoin returns the new balance: 150, then 150 minus 50 gives 100, so a negative amount
		// subtracts.
		Assert.Equal(150, db.AddCoin(150));
		Assert.Equal(100, db.AddCoin(-50));
		// The map's best is the largest distance saved so far across cars: the buggy's 30 leaves
		// the jeep's 50, and 70 then replaces it.
		db.SaveRecordForMap("desert", "jeep", 50);
		db.SaveRecordForMap("desert", "buggy", 30);
		Assert.Equal(50, db.GetBestForMap("desert"));
		db.SaveRecordForMap("desert", "jeep", 70);
		Assert.Equal(70, db.GetBestForMap("desert"));
	}
}
