/*
 * Reads car definitions from the JSON text asset "cars" in Resources and answers lookups by car
 * key: names, prices, descriptions, upgrade levels and level prices. The single instance is built
 * eagerly, but Init must run before any lookup because every getter reads mData. LoadCar joins
 * this data with saved progress from DBHandler: it instantiates the car prefab and writes each
 * upgrade item's values for the current level into the car's Vehicle2D.
 */
using UnityEngine;

using System.Collections.Generic;

using SimpleJSON;

public class CarsConfigLoader {
	
	private CarsConfigLoader(){}
	
	private static CarsConfigLoader mInstance = new CarsConfigLoader();
	
	public static CarsConfigLoader instance {
		
		get {
			return CarsConfigLoader.mInstance;	
		}
		
	}
	
	private JSONNode mData;
	
	public void Init() {
		
		TextAsset tJsonString = Resources.Load ("cars") as TextAsset;
		this.mData = JSON.Parse(tJsonString.text);

	}
	
	public string GetCarNameByKey(string carKey)
	{
		return this.mData[carKey]["name"];
	}
	
	public int GetCarPriceByKey(string carKey)
	{
		return (this.mData[carKey]["price"].AsInt);
	}
	
	public string GetCarDescriptionByKey(string carKey)
	{
		return this.mData[carKey]["description"];
	}
	
	/// <summary>
	/// Keeps the order of RamData.UPGRADEITEMS and skips items the car lacks or that have a single
	/// level entry, since those have nothing to upgrade to.
	/// </summary>
	public List<string> GetUpgradeItems(string carKey)
	{
		List<string> tResult = new List<string>();
		
		foreach (var tItem in RamData.UPGRADEITEMS)
		{
			if(this.mData[carKey][tItem] != null)
			{
				if(this.mData[carKey][tItem].Count > 1)
				{
					tResult.Add(tItem);
				}
			}
		}
		
		return tResult;
	}
	
	/// <summary>
	/// The number of level entries is the maximum level, as levels are 1-based indexes into this
	/// array.
	/// </summary>
	public int GetMaxForUpgradeItem(string carKey, string item)
	{
		return this.mData[carKey][item].Count;
	}
	
	/// <summary>
	/// Expects currentLevel of at least 1; levels 1 to 3 read the stored price at index
	/// currentLevel-1.
	/// </summary>
	public int GetNextPriceForUpgradeItem(string carKey, string item, int currentLevel)
	{
		if(currentLevel <= 3)
		{
			return (this.mData[carKey][item][currentLevel-1]["price"].AsInt);
		}else
		{
			int tPriceFirst = this.mData[carKey][item][0]["price"].AsInt;
			int tPriceSecond = this.mData[carKey][item][1]["price"].AsInt;
			
			int tPriceThird = this.mData[carKey][item][2]["price"].AsInt;

			// Extends the first three prices with a constant second difference, giving the second
			// and third prices back at levels 2 and 3; the division is integer. For prices 100,
			// 200, 400 at level 4: 100 + 3*(2*100 + 2*(400+100-400))/2 = 100 + 600 = 700.
			return tPriceFirst + (currentLevel-1)*((tPriceSecond-tPriceFirst) * 2 + (currentLevel-2) * (tPriceThird + tPriceFirst-tPriceSecond-tPriceSecond))/2;

		}
	}

    public string GetThumbnailPath(string carKey)
    {
        // The "path" value is a Resources prefix shared with LoadCar; asset names are appended to
        // it directly.
        return (string)this.mData[carKey]["path"] + "thumbnail";
    }
	
	public GameObject LoadCar(string carKey)
	{
		
		string tPrefabFullPath = (string)this.mData[carKey]["path"] + "carPrefab";
		
		UnityEngine.Object tPrefab = (GameObject)Resources.Load(tPrefabFullPath);
		
		GameObject tGameObject =(GameObject)UnityEngine.Object.Instantiate(tPrefab, new Vector3(0f, 1f, 0f), Quaternion.identity);
		
		Vehicle2D tVehicle = tGameObject.GetComponentInChildren<Vehicle2D>();
		
		//init upgrade items
		bool tIsUnlocked =(DBHandler.instance.IsCarUnlocked(carKey));
		Dictionary<string, int> tCarInfo = DBHandler.instance.GetCarInfo(carKey);
		
		for (int i = 0; i < RamData.UPGRADEITEMS.Length; i++) {
			
			string tItem = RamData.UPGRADEITEMS[i];
			
			// Locked cars are built with every item at level 1; unlocked cars need a saved level
			// in tCarInfo for every item, or the dictionary lookup throws.
			int tLevel = 1;
			
			if(tIsUnlocked){
				
				tLevel = tCarInfo[tItem];
			}
			
			if(tItem == "engine")
			{
				
				float tTorque = this.mData[carKey][tItem][tLevel-1]["torque"].AsFloat;
				float tMaxSpeed = this.mData[carKey][tItem][tLevel-1]["maxSpeed"].AsFloat;
				float tMaxWheelRotation = this.mData[carKey][tItem][tLevel-1]["maxWheelRotation"].AsFloat;
				
				tVehicle.torque = tTorque;
				tVehicle.maxSpeed = tMaxSpeed;
				tVehicle.maxWheelsRotationSpeed = tMaxWheelRotation;
				
			}else if(tItem == "suspension")
			{
				
				float tCenterOfMassY = this.mData[carKey][tItem][tLevel-1]["centerOfMass"].AsFloat;
				float tDamper = this.mData[carKey][tItem][tLevel-1]["damper"].AsFloat;
				float tSpring = this.mData[carKey][tItem][tLevel-1]["spring"].AsFloat;
				
				tVehicle.centerOfMass = new Vector2(0, tCenterOfMassY);
				foreach (var tWheel in tVehicle.parts.wheels){
					tWheel.suspension.Damper = tDamper;
					tWheel.suspension.Spring = tSpring;
				}
				
			}else if(tItem == "tire")
			{
				
				float tFriction = this.mData[carKey][tItem][tLevel-1]["friction"].AsFloat;
				
				foreach (var tWheel in tVehicle.parts.wheels){
					tWheel.tenacity = tFriction;
				} 
				
				
			}else if(tItem == "4wd")
			{
				
				Dictionary<string,float> tFourWD = new Dictionary<string, float>();
				
				// Only keys containing "_Wheel" are copied, so other fields of a 4wd level entry,
				// such as its price, are left out.
				foreach (string key in this.mData[carKey][tItem][tLevel-1].Keys)
				{
					if(key.IndexOf("_Wheel") >= 0)
					{
						
						float tValue = this.mData[carKey][tItem][tLevel-1][key].AsFloat;
						
						tFourWD.Add(key, tValue);
						
					}
				}
				
				tVehicle.fourWD = tFourWD;
				
			}else if(tItem == "fuel")
			{
				
				float tValue = this.mData[carKey][tItem][tLevel-1]["value"].AsFloat;
				
				tVehicle.maxFuelValue = tValue;
			}else if(tItem == "rotation")
			{
				
				float tValue = this.mData[carKey][tItem][tLevel-1]["value"].AsFloat;
				
				tVehicle.rotationValue = tValue;
				
			}else if(tItem == "downforce")
			{
				
				float tValue = this.mData[carKey][tItem][tLevel-1]["value"].AsFloat;
				tVehicle.downforceValue = tValue;
			}
		}
		
		return tGameObject;
	}

}
