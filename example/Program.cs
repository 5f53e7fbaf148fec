// The host's part: it builds what Unity's scenes and prefabs would hold, wires their fields and
// buttons, and runs the player loop from typed commands (see README).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using OnePF;

public static partial class Example
{
	public static void Main(string[] args)
	{
		// The prefs file sits next to the executable, so saved progress outlives the process; the
		// loop then runs one command per input line until the quit command sets Host.quit or input
		// ends.
		Boot(Path.Combine(AppContext.BaseDirectory, "playerprefs.json"));
		string line;
		while (!Host.quit && (line = Console.ReadLine()) != null) Command(line);
	}

	/// <summary>
	/// Sets up the persistent objects first, then registers every prefab and scene builder, and
	/// only then loads the first scene, because loading a scene runs its builder, which needs the
	/// registrations.
	/// </summary>
	public static void Boot(string prefsPath)
	{
		Host.Reset(prefsPath);
		Host.Build(() => {
			new GameObject("AdManager", typeof(AdManager));
			GameObject audio = new GameObject("UIAudioManager");
			UIAudioManager manager = audio.AddComponent<UIAudioManager>();
			// Music and effects get separate AudioSources on the same object, so each can be muted
			// or restarted without touching the other.
			manager.musicSource = audio.AddComponent<AudioSource>();
			manager.soundSource = audio.AddComponent<AudioSource>();
			manager.buttonClip = Clip("button");
			manager.purchaseClip = Clip("purchase");
			manager.bonusClip = Clip("bonus");
			manager.cameraClip = Clip("camera");
			manager.interfaceMusicClip = Clip("interface");
			manager.inGameMusicClip = Clip("ingame");
			new GameObject("OpenIABEventManager", typeof(OpenIABEventManager), typeof(IabScript));
		});
		// One car prefab for each key in RamData.CARS, registered under "cars/<key>/carPrefab".
		foreach (string car in RamData.CARS) Host.RegisterPrefab("cars/" + car + "/carPrefab", BuildCarPrefab(car));
		foreach (string map in RamData.MAPS) Host.RegisterPrefab("maps/" + map + "/terrain", BuildTerrainPrefab());
		Host.RegisterScene("SelectMapScene", BuildSelectMapScene);
		Host.RegisterScene("SelectCarScene", BuildSelectCarScene);
		Host.RegisterScene("UpgradeScene", BuildUpgradeScene);
		Host.RegisterScene("GameScene", BuildGameScene);
		Host.LoadLevelNow("SelectMapScene");
	}

	public static void Command(string line)
	{
		// Runs of spaces collapse. "click Restart 2" gives words ["click","Restart","2"] and rest
		// "Restart 2".
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return;
		string rest = string.Join(" ", words.Skip(1));
		switch (words[0])
		{
			case "show": Console.Write(Show()); break;
			case "click":
				int n;
				// When no button is named by the whole rest and the last word is an integer, that
				// integer is a 1-based index among same-named buttons. For example, "click Restart
				// 2" picks the second "Restart". The GameScene has one on the pause panel and one
				// on the failed panel.
				if (Buttons(rest).Length == 0 && words.Length > 2 && int.TryParse(words[words.Length - 1], out n))
					Click(string.Join(" ", words.Skip(1).Take(words.Length - 2)), n);
				else Click(rest, 1);
				break;
			// Only "escape" is mapped. Any other key name does nothing, but the frame below still
			// runs.
			case "key": if (rest == "escape") Host.PressKey(KeyCode.Escape); break;
			case "throttle": Host.SetAxis("Vertical", float.Parse(rest, CultureInfo.InvariantCulture)); break;
			case "touch":
				// "left" touches at a quarter of the screen width and anything else but "none" at
				// three quarters, both at half height. "none" lifts the touch.
				Host.SetTouch(rest == "none" ? (Vector2?)null : new Vector2(Screen.width * (rest == "left" ? 0.25f : 0.75f), Screen.height / 2));
				break;
			// Runs the given number of seconds and returns, skipping the single extra frame that
			// the other commands take.
			case "wait": Host.Run(float.Parse(rest, CultureInfo.InvariantCulture)); return;
			case "quit": Host.quit = true; return;
			default: Console.WriteLine("unknown command: " + line); return;
		}
		// Each handled command except wait, quit and unknown ones advances one frame, so its
		// effect is visible to the next "show".
		Host.Step(Host.frameTime);
	}

	static Transform[] Roots() { return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).ToArray(); }

	public static Button[] Buttons(string name)
	{
		// Order follows Roots and then each hierarchy's depth-first order, which is the order the
		// index in "click name n" counts in.
		return Roots().SelectMany(r => r.GetComponentsInChildren<Button>()).Where(b => b.name == name).ToArray();
	}

	public static void Click(string name, int n)
	{
		Button[] found = Buttons(name);
		if (found.Length < n) Console.WriteLine("no button: " + name);
		else found[n - 1].onClick.Invoke();
	}

	public static string Show()
	{
		// Lists every Button and Text under each root, with line breaks in texts flattened to
		// spaces so each entry stays on one line.
		string s = "scene " + Application.loadedLevelName + "\n";
		foreach (Transform root in Roots())
			foreach (MonoBehaviour ui in root.GetComponentsInChildren<MonoBehaviour>())
				if (ui is Button) s += "button " + ui.name + "\n";
				else if (ui is Text text) s += "text " + ui.name + ": " + text.text.Replace("\n", " ") + "\n";
		CarAndDriverScript car = UnityEngine.Object.FindObjectsOfType<CarAndDriverScript>().FirstOrDefault();
		GameObject fuel = GameObject.Find("FuelBar");
		// The car position and fuel bar are added only in GameScene, and only once both the car
		// script and a "FuelBar" object exist.
		if (Application.loadedLevelName == "GameScene" && car != null && fuel != null)
		{
			Image bar = fuel.GetComponent<Image>();
			s += "car " + car.vehicleGameObject.transform.position + "\nfuel " + bar.fillAmount.ToString("F2", CultureInfo.InvariantCulture) + " " + bar.color + "\n";
		}
		return s;
	}

	/// <summary>
	/// 22050 samples at 44100 Hz in one channel is a half-second clip.
	/// </summary>
	static AudioClip Clip(string name) { return AudioClip.Create(name, 22050, 1, 44100, false); }

	static GameObject Ui(string name, Transform parent, params Type[] components)
	{
		// RectTransform is put first so every UI object gets one when it is created.
		GameObject go = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray());
		// worldPositionStays false keeps the new object's local layout under its parent.
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	static Text Label(string name, Transform parent, string text = "")
	{
		Text label = Ui(name, parent, typeof(Text)).GetComponent<Text>();
		label.text = text;
		return label;
	}

	static Button Btn(string name, Transform parent, UnityAction onClick, string text = null)
	{
		Button button = Ui(name, parent, typeof(Button)).GetComponent<Button>();
		if (onClick != null) button.onClick.AddListener(onClick);
		// An empty string still makes a child Text named name + "Text", while null makes none.
		// Popup and the upgrade popup pass "" just to get that Text.
		if (text != null) Label(name + "Text", button.transform, text);
		return button;
	}
}
