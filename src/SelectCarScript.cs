/*
 * Runs the car selection screen. It shows the selected car's model, fills a horizontal scroll list
 * with one icon per entry in RamData.CARS, and handles choosing a car, unlocking it with coins or
 * opening the shop. Selection lives in RamData.selectedCarIndex and selectedCarKey, while coins
 * and unlock state come from DBHandler. The purchase-done observer is registered in Awake and
 * removed when leaving through OnBack or OnNext. The scroll position is kept in a static field
 * across scene loads.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectCarScript : MonoBehaviour {
	public GameObject shopPanelPrefab;
	public GameObject carIconPrefab;
	public GameObject scrollContent;
	public GameObject unlockPop;

	public Button nextBtn;
	public Text mapTitleText;
	public Text balanceText;
	public Text unlockTitleText;
	public Text unlockDescriptionText;
	public Text unlockCostText;
	public Text unlockCostMarginText;
	public Text unlockConfirmText;

	private GameObject mCarObject;

	/// <summary>
	/// Static so it outlives this scene: restored in Start, and saved only in OnNext before moving
	/// to UpgradeScene.
	/// </summary>
	static private Vector2 mScrollContentAnchoredPosition=new Vector2(0, 0);
	void Awake() {
		NotificationCenter.DefaultCenter.AddObserver(this, "OnPurchaseDoneNotifycation");
		// Replaces whatever was assigned in the inspector with the object named "Balance" in the
		// scene.
		balanceText = GameObject.Find ("Balance").GetComponent<Text> ();
	}

	void Start () {
		LoadCar();
		unlockPop.SetActive (false);

		string mapName = MapsConfigLoader.instance.GetMapNameByKey (RamData.selectedMapKey);
		int best = DBHandler.instance.GetBestForMap (RamData.selectedMapKey);
		mapTitleText.text = string.Format ("{0} - best:{1}m", mapName, best);

		balanceText.text = DBHandler.instance.GetCoinCount ().ToString ();

		// Starts SvgParser.instance.Parse for the selected map key as a coroutine; this method
		// does not wait for it.
		StartCoroutine(SvgParser.instance.Parse (RamData.selectedMapKey));

		RectTransform content = scrollContent.GetComponent<RectTransform> ();
		content.anchoredPosition = mScrollContentAnchoredPosition;
		// Each icon takes 240 units plus a 10 unit left margin, so 5 cars give a content width of
		// 1210.
		content.sizeDelta = new Vector2 (RamData.CARS.Length * 240 + 10, 0);
		
		for (int i = 0; i < RamData.CARS.Length; i ++) {
			bool unlocked = DBHandler.instance.IsCarUnlocked(RamData.CARS[i]);
			
			GameObject newCar = Instantiate (carIconPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			RectTransform rtransform = newCar.GetComponent<RectTransform> ();
			
			rtransform.SetParent (scrollContent.transform, false);
			// Icon i sits at x = 10 + 240 * i, so the third icon (i = 2) is at 490.
			rtransform.anchoredPosition = new Vector2 (10 + 240 * i, 0);
			
			Button btn = newCar.GetComponent<Button> ();

			Text[] txts = newCar.GetComponentsInChildren<Text>();
			Image img = newCar.transform.Find("thumbnail").GetComponent<Image>();
			img.sprite = Resources.Load<Sprite> (CarsConfigLoader.instance.GetThumbnailPath(RamData.CARS[i]));

			if (unlocked) {
				// Each icon gets its own new material: the default UI shader when unlocked, the
				// gray shader when locked.
				img.material = new Material (Shader.Find ("UI/Default"));
			} else {
				img.material = new Material (Shader.Find ("UI/Gray"));
			}

			// Child texts are matched by GameObject name; a locked car shows its price and an
			// unlocked one shows nothing.
			for (int j = 0; j < txts.Length; j ++) {
				if (txts[j].gameObject.name == "title") {
					txts [j].text = CarsConfigLoader.instance.GetCarNameByKey(RamData.CARS[i]);
				} else if (txts [j].gameObject.name == "price") {
					if (!unlocked) {
						txts [j].text = CarsConfigLoader.instance.GetCarPriceByKey(RamData.CARS [i]).ToString ();
					} else {
						txts [j].text = string.Empty;
					}
				}
			}

			btn.name = "car " + i;
			if (i != RamData.selectedCarIndex) {
				btn.gameObject.transform.Find("border").gameObject.SetActive(false);
			} else {
				btn.gameObject.transform.Find("border").gameObject.SetActive(true);
			}
			// btn is declared inside the loop, so each listener captures its own button.
			btn.onClick.AddListener (() => OnCarSelected (btn));
		}
	}

	void Update () {
	}

	/// <summary>
	/// Destroys any earlier model before loading the one for RamData.selectedCarKey, then freezes
	/// the CarBody rigidbody's Z position so the car only moves in the X-Y plane.
	/// </summary>
	void LoadCar () {
		if (mCarObject != null) {
			Destroy (mCarObject);
		}

		mCarObject = CarsConfigLoader.instance.LoadCar (RamData.selectedCarKey);
		Rigidbody rb = mCarObject.transform.Find ("CarBody").rigidbody;
		rb.constraints |= RigidbodyConstraints.FreezePositionZ;
	}

	void OnCarSelected (Button sender) {
		UIAudioManager.instance.PlayButtonSound ();

		// The button's index among the scroll content children is taken as the car index. This
		// relies on the icons being added in RamData.CARS order with no other Button below
		// scrollContent.
		Button[] btns = scrollContent.GetComponentsInChildren<Button> ();
		for (int i = 0; i < btns.Length; i ++) {
			if (sender == btns[i]) {
				// Clicking the car that is already selected does nothing, so the model is not
				// reloaded.
				if (RamData.selectedCarIndex != i) {
					btns[i].gameObject.transform.Find("border").gameObject.SetActive(true);
					// Hides the border on the previous selection, which is found through the old
					// selectedCarIndex before it is overwritten.
					btns[RamData.selectedCarIndex].gameObject.transform.Find("border").gameObject.SetActive(false);
					
					RamData.selectedCarIndex = i;
					RamData.selectedCarKey = RamData.CARS[i];
					LoadCar();
				}
				break;
			}
		}
	}

	public void OnBack () {
		NotificationCenter.DefaultCenter.RemoveObserver (this, "OnPurchaseDoneNotifycation");
		UIAudioManager.instance.PlayButtonSound ();

		Application.LoadLevel ("SelectMapScene");
	}

	/// <summary>
	/// An unlocked car leads to UpgradeScene. A locked car opens the unlock popup instead.
	/// </summary>
	public void OnNext () {
		UIAudioManager.instance.PlayButtonSound ();

		string carKey = RamData.selectedCarKey;
		bool unlocked = DBHandler.instance.IsCarUnlocked (carKey);

		if (unlocked) {
			NotificationCenter.DefaultCenter.RemoveObserver (this, "OnPurchaseDoneNotifycation");
			RectTransform content = scrollContent.GetComponent<RectTransform> ();
			mScrollContentAnchoredPosition = content.anchoredPosition;

			Application.LoadLevel ("UpgradeScene");
		} else {
			unlockPop.SetActive(true);

			string carName = CarsConfigLoader.instance.GetCarNameByKey (carKey);
			int price = CarsConfigLoader.instance.GetCarPriceByKey (carKey);
			string desc = CarsConfigLoader.instance.GetCarDescriptionByKey (carKey);

			// Shortfall in coins. For example, a price of 500 with 320 coins gives 180, so the
			// popup shows "You need 180 more coins" and the button reads "Get Coins"; zero or less
			// shows "Confirm".
			int margin = price - DBHandler.instance.GetCoinCount ();

			unlockTitleText.text = string.Format ("Unlock {0}?", carName);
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
	}

	public void onUnlockCancelBtnClicked () {
		UIAudioManager.instance.PlayButtonSound ();

		unlockPop.SetActive (false);
	}

	/// <summary>
	/// Recomputes the shortfall instead of relying on the popup label. If coins are short, it opens
	/// a shop panel parented to this object; otherwise it spends the coins and unlocks the car.
	/// </summary>
	public void onUnlockConfirmBtnClicked () {
		UIAudioManager.instance.PlayButtonSound ();

		string carKey = RamData.selectedCarKey;
		int price = CarsConfigLoader.instance.GetCarPriceByKey (carKey);

		int carginCoin = price - DBHandler.instance.GetCoinCount ();
		
		if (carginCoin > 0) {
			unlockPop.SetActive(false);
			GameObject newPanel = Instantiate (shopPanelPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			RectTransform rectTransform = newPanel.GetComponent<RectTransform> ();
			rectTransform.SetParent (this.transform, false);
		} else {
			// AddCoin with a negative amount deducts the price, and the returned value is shown as
			// the new balance.
			int remainingCoin = DBHandler.instance.AddCoin(-price);
			DBHandler.instance.UnlockCarIfLocked(carKey);
			
			balanceText.text = remainingCoin.ToString ();
			unlockPop.SetActive(false);
			
			// The icon is found by child index, which matches RamData.selectedCarIndex because the
			// icons were added in CARS order.
			Transform carTransform = scrollContent.transform.GetChild(RamData.selectedCarIndex);
			Image img = carTransform.Find("thumbnail").GetComponent<Image>();
			Text price_txt = carTransform.Find ("price").GetComponent<Text> ();
			
			img.material = new Material (Shader.Find ("UI/Default"));
			price_txt.text = string.Empty;

			UIAudioManager.instance.PlayPurchaseSound();
		}
	}

	public void OnBuyCoinClicked () {
		UIAudioManager.instance.PlayButtonSound ();

		GameObject newPanel = Instantiate (shopPanelPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		RectTransform rectTransform = newPanel.GetComponent<RectTransform> ();
		rectTransform.SetParent (this.transform, false);
	}

	/// <summary>
	/// Invoked by NotificationCenter through the method name registered in Awake, so renaming it
	/// breaks the link.
	/// </summary>
	private void OnPurchaseDoneNotifycation() {
		balanceText.text = DBHandler.instance.GetCoinCount ().ToString ();
	}
}
