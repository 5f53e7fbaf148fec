/*
 * CARS, MAPS and UPGRADEITEMS hold the key strings that saved data, prefab paths and descriptions
 * are indexed by. Each selected index and its key start at the first entry but are separate
 * fields, so code that changes one must also set the other. ITEMS_DESCRIPTION uses the same keys
 * as UPGRADEITEMS.
 */
using System.Collections.Generic;

/// <summary>
/// Static state of the running game. The first car and the first map are the defaults.
/// </summary>
public class RamData {

	public static string[] CARS = new string[] {"jeep", "tractor", "buggy", "super_diesel", "monster"};
	public static string[] MAPS = new string[] {"countryside", "desert", "darknight", "arctic"};

	public static int selectedCarIndex = 0;
	public static string selectedCarKey = CARS[0];
	public static int selectedMapIndex = 0;
	public static string selectedMapKey = MAPS[0];

	public static string[] UPGRADEITEMS = new string[] {"engine", "suspension", "tire", "4wd", "fuel", "rotation", "downforce"};

	public static Dictionary<string, string> ITEMS_DESCRIPTION = new Dictionary<string, string> {
		{"engine", "More power and a higher top speed."},
		{"suspension", "A lower centre of mass and firmer springs."},
		{"tire", "Better grip on the ground."},
		{"4wd", "Drives the front wheels too."},
		{"fuel", "A bigger tank, for longer drives."},
		{"rotation", "Spins faster in the air, for flips."},
		{"downforce", "Presses the car onto the ground."}
	};

	public static bool bonus4Rate = true;
	public static bool testMode = false;
	public static bool showFPS = false;
}
