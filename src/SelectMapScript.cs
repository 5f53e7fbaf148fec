/*
 * Runs the map selection menu. Awake initialises DBHandler, CarsConfigLoader and MapsConfigLoader,
 * and Start builds a scroll list with one icon per entry in RamData.MAPS, along with the music and
 * sound toggles. Clicking an unlocked map stores it in RamData and loads SelectCarScene. Clicking
 * a locked one opens a popup whose confirm button either opens the shop or spends coins to unlock
 * the map. Coin balance updates arrive through the purchase-done notification, and the scroll
 * position is kept in a static field across scene loads.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectMapScript : MonoBehaviour {
	public GameObject MapIconPrefab;
	public GameObject shopPanelPrefab;
	public GameObject scrollContent;
	public GameObject musicOnGameObject;
	public GameObject musicOffGameObject;
	public GameObject soundOnGameObject;
	public GameObject soundOffGameObject;
	public GameObject unlockPop;

	public Text unlockTitleText;
	public Text unlockDescriptionText;
	public Text unlockCostText;
	public Text unlockCostMarginText;
	public Text unlockConfirmText;

	private Text mBalanceText;

	/// <summary>
	/// Static so the scroll offset survives leaving and returning to this scene; saved only when an
	/// unlocked map is chosen.
	/// </summary>
	static private Vector2 mScrollContentAnchoredPosition=new Vector2(0, 0);
	void Awake () {
		// Initialised here so the coin count, unlock state and map config are ready before Start
		// reads them.
		DBHandler.instance.Init ();
		CarsConfigLoader.instance.Init ();
		MapsConfigLoader.instance.Init ();

		NotificationCenter.DefaultCenter.AddObserver(this, "OnPurchaseDoneNotifycation");
		mBalanceText = GameObject.Find ("Balance").GetComponent<Text> ();
	}

	void Start () {
		// Applies the saved music and sound settings to the UI audio at scene start.
		UIAudioManager.instance.SetMusicMute (!DBHandler.instance.musicOn);
		UIAudioManager.instance.SetSoundMute (!DBHandler.instance.soundOn);

		mBalanceText.text = DBHandler.instance.GetCoinCount ().ToString ();

		RectTransform content = scrollContent.GetComponent<RectTransform> ();
		content.anchoredPosition = mScrollContentAnchoredPosition;
		// Each map icon takes 310 units plus a 10 unit margin, so 4 maps give a width of 1250.
		content.sizeDelta = new Vector2 (RamData.MAPS.Length * 310 + 10, 0);

		for (int i = 0; i < RamData.MAPS.Length; i ++) {
			string key = RamData.MAPS[i];
			GameObject newMap = Instantiate (MapIconPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			bool unlocked = DBHandler.instance.IsMapUnlocked (key);

			Text[] txts = newMap.GetComponentsInChildren<Text>();
			for (int j = 0; j < txts.Length; j ++) {
				if (txts[j].gameObject.name == "MapName") {
					txts [j].text = MapsConfigLoader.instance.GetMapNameByKey(key);
				} else if (txts [j].gameObject.name == "Best") {
					// An unlocked map shows its best distance; a locked one shows its unlock cost.
					if (unlocked) {
						int best = DBHandler.instance.GetBestForMap(key);
						txts [j].text = string.Format("Best: {0}m", best);
					} else {
						int cost = MapsConfigLoader.instance.GetMapPriceByKey(key);
						txts [j].text = string.Format ("Cost: {0} coins", cost);
					}
				}
			}
			// The "Gray" overlay is shown only for locked maps.
			newMap.transform.Find ("Gray").gameObject.SetActive(!unlocked);
			Image img = newMap.transform.Find("thumbnail").GetComponent<Image>();
			img.sprite = Resources.Load<Sprite>(MapsConfigLoader.instance.GetThumbnailPath(key));

			RectTransform rectTransform = newMap.GetComponent<RectTransform> ();
			rectTransform.SetParent (scrollContent.transform, false);
			// Icon i sits at x = 10 + 310 * i, so the second icon (i = 1) is at 320.
			rectTransform.anchoredPosition = new Vector2 (10 + 310 * i, 0);

			Button btn = newMap.GetComponent<Button> ();
			btn.name = "button " + i;
			btn.onClick.AddListener (() => OnMapSelected (btn));
		}

		bool musicOn = DBHandler.instance.musicOn;
		musicOnGameObject.SetActive (musicOn);
		musicOffGameObject.SetActive (!musicOn);

		bool soundOn = DBHandler.instance.soundOn;
		soundOnGameObject.SetActive (soundOn);
		soundOffGameObject.SetActive (!soundOn);
	}
	
	void Update () {
		// The Escape key quits the application from this screen.
		if (Input.GetKeyDown (KeyCode.Escape)) {
			Application.Quit();
		}
	}

	void OnDisable () {

	}

	void OnMapSelected (Button sender) {
		UIAudioManager.instance.PlayButtonSound ();

		Button[] btns = scrollContent.GetComponentsInChildren<Button> ();
		// The button index is taken as the map index, which relies on the icons being the only
		// buttons under scrollContent, added in RamData.MAPS order.
		for (int i = 0; i < btns.Length; i ++) {
			if (sender == btns[i]) {
				// The selection is stored even for locked maps, because onUnlockConfirmBtnClicked
				// reads it back.
				RamData.selectedMapIndex = i;
				RamData.selectedMapKey = RamData.MAPS[i];

				string mapKey = RamData.selectedMapKey;

				bool unlocked = DBHandler.instance.IsMapUnlocked(mapKey);

				if (unlocked) {
					NotificationCenter.DefaultCenter.RemoveObserver (this, "OnPurchaseDoneNotifycation");
					RectTransform content = scrollContent.GetComponent<RectTransform> ();
					mScrollContentAnchoredPosition = content.anchoredPosition;
					
					Application.LoadLevel ("SelectCarScene");
				} else {
					unlockPop.SetActive(true);

					string mapName = MapsConfigLoader.instance.GetMapNameByKey(mapKey);
					int price = MapsConfigLoader.instance.GetMapPriceByKey(mapKey);
					string desc = MapsConfigLoader.instance.GetMapDescriptionByKey(mapKey);
				
					// Shortfall in coins. For example, a price of 300 with 100 coins gives 200,
					// shown as "You need 200 more coins" with a "Get Coins" button.
					int margin = price - DBHandler.instance.GetCoinCount();

					unlockTitleText.text = string.Format ("Unlock {0}?", mapName);
					unlockDescriptionText.text = desc;
					unlockCostText.text = string.Format ("Unlock cost: {0} coins", price);
					if (margin > 0) {
						unlockCostMarginText.text = string.Format ("You need {0} more coins", margin);
						unlockConfirmText.text = "Get Coins";
					} else {
						unlockCostMarginText.text = string.Empty;
						unlockConfirmText.text  = "Confirm";
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// Deletes every saved PlayerPrefs key; the list and balance on screen are not rebuilt.
	/// </summary>
	public void ClearData () {
		PlayerPrefs.DeleteAll ();
	}

	public void OnSettingBtnClicked () {
		UIAudioManager.instance.PlayButtonSound ();
	}

	/// <summary>
	/// Flips the stored music flag, swaps the on/off icons and updates the mute state before
	/// playing the click.
	/// </summary>
	public void OnMusicSettingClicked () {
		bool musicOn = !DBHandler.instance.musicOn;
		DBHandler.instance.musicOn = musicOn;
		musicOnGameObject.SetActive (musicOn);
		musicOffGameObject.SetActive (!musicOn);
		UIAudioManager.instance.SetMusicMute (!musicOn);

		UIAudioManager.instance.PlayButtonSound ();
	}

	/// <summary>
	/// Same pattern as the music toggle, applied to sound effects.
	/// </summary>
	public void OnSoundSettingClicked () {
		bool soundOn = !DBHandler.instance.soundOn;
		DBHandler.instance.soundOn = soundOn;
		soundOnGameObject.SetActive (soundOn);
		soundOffGameObject.SetActive (!soundOn);
		UIAudioManager.instance.SetSoundMute (!soundOn);

		UIAudioManager.instance.PlayButtonSound ();
	}

	public void OnExitClicked () {
		UIAudioManager.instance.PlayButtonSound ();
		Application.Quit ();
	}

	public void OnBuyCoinClicked () {
		UIAudioManager.instance.PlayButtonSound ();
		
		GameObject newPanel = Instantiate (shopPanelPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		RectTransform rectTransform = newPanel.GetComponent<RectTransform> ();
		rectTransform.SetParent (this.transform, false);
	}
	
	private void OnPurchaseDoneNotifycation() {
		mBalanceText.text = DBHandler.instance.GetCoinCount ().ToString ();
	}

	public void onUnlockCancelBtnClicked () {
		UIAudioManager.instance.PlayButtonSound ();

		unlockPop.SetActive (false);
	}

	/// <summary>
	/// Checks the balance again at confirm time. If coins are short, it opens a shop panel parented
	/// to this object; otherwise it spends the coins through AddCoin(-price) and unlocks the map.
	/// </summary>
	public void onUnlockConfirmBtnClicked () {
		UIAudioManager.instance.PlayButtonSound ();
		
		string mapKey = RamData.selectedMapKey;
		int price = MapsConfigLoader.instance.GetMapPriceByKey(mapKey);
		
		int carginCoin = price - DBHandler.instance.GetCoinCount ();
		
		if (carginCoin > 0) {
			unlockPop.SetActive(false);
			GameObject newPanel = Instantiate (shopPanelPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			RectTransform rectTransform = newPanel.GetComponent<RectTransform> ();
			rectTransform.SetParent (this.transform, false);
		} else {
			int remainingCoin = DBHandler.instance.AddCoin(-price);
			DBHandler.instance.UnlockMap(mapKey);
			mBalanceText.text = remainingCoin.ToString ();
			unlockPop.SetActive(false);
			
			// The icon is found by child index RamData.selectedMapIndex, matching the order in
			// which the icons were created.
			Transform mapTransform = scrollContent.transform.GetChild(RamData.selectedMapIndex);
			mapTransform.Find ("Gray").gameObject.SetActive (false);
			Text best_txt = mapTransform.Find ("Best").GetComponent<Text> ();
			
			// Sets the label straight to zero rather than reading the best from DBHandler.
			best_txt.text = "Best: 0m";
		}
	}
}
