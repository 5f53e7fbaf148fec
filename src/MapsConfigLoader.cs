using UnityEngine;

using SimpleJSON;

/// <summary>
/// Singleton holding the maps.json tree. Init must run before any getter, or mData is null.
/// </summary>
public class MapsConfigLoader {

	private MapsConfigLoader(){}

	private static MapsConfigLoader mInstance = new MapsConfigLoader();

	public static MapsConfigLoader instance {
		get {
			return MapsConfigLoader.mInstance;
		}
	}

	private JSONNode mData;

	public void Init() {
		TextAsset tJsonString = Resources.Load ("maps") as TextAsset;
		this.mData = JSON.Parse(tJsonString.text);
	}

	public string GetMapNameByKey(string mapKey) {
		return this.mData[mapKey]["name"];
	}

	public int GetMapPriceByKey(string mapKey) {
		return this.mData[mapKey]["price"].AsInt;
	}

	public string GetMapDescriptionByKey(string mapKey) {
		return this.mData[mapKey]["description"];
	}

	public string GetThumbnailPath(string mapKey) {
		return (string)this.mData[mapKey]["path"] + "thumbnail";
	}

	/// <summary>
	/// The theme lives in the map's own folder; its background is path + "bg".
	/// </summary>
	public string GetThemePath(string mapKey) {
		return this.mData[mapKey]["path"];
	}

	/// <summary>
	/// Metres between two distance targets.
	/// </summary>
	public int GetDistanceBonusInterval(string mapKey) {
		return this.mData[mapKey]["bonusInterval"].AsInt;
	}

	/// <summary>
	/// Coins for the first target; each later target gives bonusDelta more.
	/// </summary>
	public int GetBonusStartValue(string mapKey) {
		return this.mData[mapKey]["bonusStart"].AsInt;
	}

	public int GetBonusDeltaValue(string mapKey) {
		return this.mData[mapKey]["bonusDelta"].AsInt;
	}

	/// <summary>
	/// A new instance of the terrain prefab registered at the map's path + "terrain".
	/// </summary>
	public GameObject GetTerrainGameObject(string mapKey) {
		UnityEngine.Object tPrefab = Resources.Load((string)this.mData[mapKey]["path"] + "terrain");
		return (GameObject)UnityEngine.Object.Instantiate(tPrefab);
	}
}
