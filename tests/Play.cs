using System;
using System.IO;
using UnityEngine;
using OnePF;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the example does, with PlayerPrefs in a folder of the test's own.
static class Play
{
	public static void Boot(bool fresh = true)
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-tests");
		Directory.CreateDirectory(dir);
		string prefs = Path.Combine(dir, "prefs.json");
		if (fresh) File.Delete(prefs);
		RamData.selectedMapIndex = RamData.selectedCarIndex = 0;
		RamData.selectedMapKey = RamData.MAPS[0];
		RamData.selectedCarKey = RamData.CARS[0];
		RamData.bonus4Rate = true;
		OpenIAB.testStorePays = false;
		Example.Boot(prefs);
	}

	public static void Do(params string[] commands)
	{
		foreach (string c in commands) Example.Command(c);
	}

	public static string Show() { return Example.Show(); }
}
