using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Saved progress in PlayerPrefs. Every call reads PlayerPrefs, so PlayerPrefs.DeleteAll resets
/// it all. The first car and the first map are always unlocked.
/// </summary>
public class DBHandler {

	private DBHandler(){}

	private static DBHandler mInstance = new DBHandler();

	public static DBHandler instance {
		get {
			return DBHandler.mInstance;
		}
	}

	public void Init() {
	}

	public int GetCoinCount() {
		return PlayerPrefs.GetInt("coins", 0);
	}

	/// <summary>
	/// delta may be negative; returns the new balance.
	/// </summary>
	public int AddCoin(int delta) {
		int tBalance = GetCoinCount() + delta;
		PlayerPrefs.SetInt("coins", tBalance);
		return tBalance;
	}

	public bool IsCarUnlocked(string carKey) {
		return carKey == RamData.CARS[0] || PlayerPrefs.GetInt("car_" + carKey, 0) == 1;
	}

	public void UnlockCarIfLocked(string carKey) {
		SetBool("car_" + carKey, true);
	}

	/// <summary>
	/// Item to level, 1-based, for every item of RamData.UPGRADEITEMS.
	/// </summary>
	public Dictionary<string, int> GetCarInfo(string carKey) {
		Dictionary<string, int> tInfo = new Dictionary<string, int>();
		foreach (string tItem in RamData.UPGRADEITEMS) {
			tInfo[tItem] = PlayerPrefs.GetInt(carKey + "_" + tItem, 1);
		}
		return tInfo;
	}

	public void UpgradeCar(string carKey, string item) {
		PlayerPrefs.SetInt(carKey + "_" + item, GetCarInfo(carKey)[item] + 1);
	}

	public bool IsMapUnlocked(string mapKey) {
		return mapKey == RamData.MAPS[0] || PlayerPrefs.GetInt("map_" + mapKey, 0) == 1;
	}

	public void UnlockMap(string mapKey) {
		SetBool("map_" + mapKey, true);
	}

	public int GetBestForMap(string mapKey) {
		return PlayerPrefs.GetInt("best_" + mapKey, 0);
	}

	/// <summary>
	/// Keeps the best distance of the map, whichever car drove it.
	/// </summary>
	public void SaveRecordForMap(string mapKey, string carKey, int distance) {
		if (distance > GetBestForMap(mapKey)) {
			PlayerPrefs.SetInt("best_" + mapKey, distance);
		}
	}

	public bool iap {
		get { return PlayerPrefs.GetInt("iap", 0) == 1; }
		set { SetBool("iap", value); }
	}

	public bool soundOn {
		get { return PlayerPrefs.GetInt("sound", 1) == 1; }
		set { SetBool("sound", value); }
	}

	public bool musicOn {
		get { return PlayerPrefs.GetInt("music", 1) == 1; }
		set { SetBool("music", value); }
	}

	public bool rated {
		get { return PlayerPrefs.GetInt("rated", 0) == 1; }
		set { SetBool("rated", value); }
	}

	private void SetBool(string key, bool value) {
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}
}
